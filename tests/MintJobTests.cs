/*
 * Runs connect and mint end to end through IndexViewModel on fresh clients, checking wallet
 * status, quantity limits, mint progress and the response to wallet events. Each client is started
 * on its own node account, because the hub remembers reservations per wallet.
 */
using System.Threading.Tasks;
using GarroLio.LunarMint.Blazor.Client.Models;
using MetaMask.Blazor;
using Nethereum.Web3;
using Xunit;

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    /// <summary>
    /// Jobs 3 to 7 through IndexViewModel, the hub stand-in and the node. Each test has a node
    /// account of its own, since the hub keeps what each wallet has reserved.
    /// </summary>
    public class MintJobTests
    {
        [Fact]
        public async Task ConnectShowsTheBalanceAndTheCost()
        {
            await using var client = await Client.Start(1);
            await client.Connect();

            var wallet = client.ViewModel.CurrentWalletStatus;
            Assert.True(wallet.IsRegistered);
            Assert.Equal(WalletAllowState.Allowed, wallet.AllowState);
            Assert.Equal(1337, wallet.ChainId);
            Assert.Equal(3, wallet.TokensAllowed);
            // The local node's account holds 1000 ETH, so the allowance of 3 limits the count, not
            // the balance.
            Assert.Equal(1000m, wallet.DisplayBalance);
            Assert.Equal(3, wallet.BalanceVerifiedDetails.MaxNftsAllowed);
            // Three NFTs at 0.05 each make 0.15, plus the estimated gas converted from wei.
            Assert.Equal(0.15m + Web3.Convert.FromWei(wallet.EstimatedGas), wallet.BalanceVerifiedDetails.CryptoNeededForRequested);
        }

        [Fact]
        public async Task QuantityStaysWithinTheAllowanceAndTheTotalsFollowIt()
        {
            await using var client = await Client.Start(4);
            await client.Connect();
            var viewModel = client.ViewModel;

            // After connecting, the quantity starts at the allowance of 3, so it can only go down.
            Assert.Equal(3, viewModel.QuantityRequested);
            Assert.True(viewModel.IsDecrementEnabled);
            Assert.False(viewModel.IsIncrementEnabled);
            Assert.False(viewModel.IsMintEnabled);

            viewModel.QuantityRequested = 1;
            viewModel.CurrentWalletStatus.IsTermsChecked = true;
            // One is the lowest quantity the buttons allow.
            Assert.False(viewModel.IsDecrementEnabled);
            Assert.True(viewModel.IsIncrementEnabled);
            Assert.True(viewModel.IsMintEnabled);
            Assert.Equal(0.05m + Web3.Convert.FromWei(viewModel.CurrentWalletStatus.EstimatedGas), viewModel.CurrentWalletStatus.BalanceVerifiedDetails.CryptoNeededForRequested);

            // Zero disables minting even with the terms box checked.
            viewModel.QuantityRequested = 0;
            Assert.False(viewModel.IsMintEnabled);
        }

        [Fact]
        public async Task MintIssuesEachTokenAndSaysSo()
        {
            await using var client = await Client.Start(2);
            await client.Connect();
            var viewModel = client.ViewModel;
            var tokenTexts = 0;
            // Counts each change into TokenIssued, so there should be one per token minted.
            viewModel.PropertyChanged += (_, e) => tokenTexts += e.PropertyName == nameof(viewModel.MintState) && viewModel.MintState == MintState.TokenIssued ? 1 : 0;

            await client.Mint(2);

            Assert.Equal(2, tokenTexts);
            // The two tokens come back with consecutive ids.
            Assert.Equal(viewModel.TokensReceived[0] + 1, viewModel.TokensReceived[1]);
            Assert.Equal(Severity.Info, viewModel.MintProgress.Severity);
            Assert.Equal("You've successfully minted 2 Lunar Meteorite NFTs!", viewModel.MintProgress.DisplayText);
            Assert.NotNull(viewModel.TokenSupply);

            // A second mint of 1 still fits the allowance of 3, and its text uses the singular.
            await client.Mint(1);
            Assert.Equal("You've successfully minted 1 Lunar Meteorite NFT!", viewModel.MintProgress.DisplayText);
        }

        [Fact]
        public async Task AccountSwitchesKeepEachWalletsStateAndOtherChainsAreRefused()
        {
            await using var client = await Client.Start(1);
            await client.Connect();
            var viewModel = client.ViewModel;
            var first = viewModel.CurrentWalletStatus;
            // A MetaMaskService with a null runtime is enough here: the On methods only raise the
            // static events and never load the JS module.
            var wallet = new MetaMaskService(null);

            // Account 9 is the one that is refused as not allowlisted in RefusalTests.
            await wallet.OnAccountsChanged((await client.MetaMask.Rpc("eth_accounts"))[9].GetString());
            await client.Until(MintState.WalletNotAllowlisted);
            Assert.NotSame(first, viewModel.CurrentWalletStatus);
            Assert.True(viewModel.CurrentWalletStatus.IsRegistered);

            // An upper-cased address brings back the same status object, so earlier wallets are
            // found regardless of letter case.
            await wallet.OnAccountsChanged(first.Address.ToUpperInvariant());
            Assert.Same(first, viewModel.CurrentWalletStatus);
            await client.Until(MintState.NftCalculationComplete);

            // 0x53a is 1338, which is not the local chain id of 1337.
            await wallet.OnChainChanged("0x53a");
            Assert.False(viewModel.IsCorrectChain);
            Assert.False(viewModel.IsMintEnabled);

            // An empty account clears the wallet and returns to the registered state.
            await wallet.OnAccountsChanged("");
            Assert.Null(viewModel.CurrentWalletStatus);
            Assert.Equal(MintState.UserRegistered, viewModel.MintState);
        }
    }
}
