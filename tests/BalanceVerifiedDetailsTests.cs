/*
 * Checks the BalanceVerifiedDetails arithmetic with round ETH amounts converted to wei, so each
 * expected figure can be traced by hand.
 */
using GarroLio.LunarMint.Blazor.Client.Models;
using Nethereum.Web3;
using Xunit;

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    public class BalanceVerifiedDetailsTests
    {
        [Fact]
        public void RequestedAndMaximumFollowTheBalance()
        {
            // 1 ETH covers four NFTs at 0.2 ETH plus 0.1 ETH of gas; the allowance is five.
            var details = new BalanceVerifiedDetails("ETH", 5, Web3.Convert.ToWei(1), Web3.Convert.ToWei(0.2m), Web3.Convert.ToWei(0.1m), 5);
            // Requesting 2 costs 2 × 0.2 + 0.1 gas = 0.5, which the 1 ETH balance covers, so
            // nothing more is needed.
            details.UpdateAdditionalNeeded(2);

            // (1 − 0.1 gas) / 0.2 = 4.5, so the balance pays for 4 whole NFTs, and the allowance
            // of 5 does not lower that.
            Assert.Equal(4, details.WalletBalanceMaxNfts);
            Assert.Equal(4, details.MaxNftsAllowed);
            Assert.Equal(0.2m, details.CostPerNft);
            Assert.Equal(0.5m, details.CryptoNeededForRequested);
            Assert.Equal(0m, details.AdditionalCryptoNeededForRequested);
            // The maximum is taken from the last argument, 5: 5 × 0.2 + 0.1 = 1.1, which is 0.1
            // above the balance.
            Assert.Equal(0.1m, details.AdditionalCryptoNeededForMax);

            details.UpdateAdditionalNeeded(5);
            Assert.Equal(1.1m, details.CryptoNeededForRequested);
            Assert.Equal(0.1m, details.AdditionalCryptoNeededForRequested);
        }

        [Fact]
        public void ABalanceBelowOneNftCoversNone()
        {
            // 0.25 − 0.1 gas leaves 0.15, less than one 0.2 NFT, so none; for the allowance of 3,
            // 3 × 0.2 + 0.1 − 0.25 = 0.45 is missing.
            var details = new BalanceVerifiedDetails("ETH", 5, Web3.Convert.ToWei(0.25m), Web3.Convert.ToWei(0.2m), Web3.Convert.ToWei(0.1m), 3);

            Assert.Equal(0, details.MaxNftsAllowed);
            Assert.Equal(0.45m, details.AdditionalCryptoNeededForMax);
        }
    }
}
