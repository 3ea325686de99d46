using System;
using System.Numerics;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.Models
{
    /// <summary>
    /// The cost of a mint against a wallet's balance. Inputs are in wei; the amounts shown are in
    /// ether. The gas is paid in with the deposit, one wei a unit, as SubmitDeposit sends it.
    /// </summary>
    public class BalanceVerifiedDetails
    {
        public BalanceVerifiedDetails(string shortName, int maxPurchasePerWallet, BigInteger balance, BigInteger mintPriceInWei, BigInteger estimatedGas, int tokensAllowed)
        {
            ShortName = shortName;
            Balance = balance;
            MintPriceInWei = mintPriceInWei;
            EstimatedGas = estimatedGas;
            MaxQuantity = Math.Min(maxPurchasePerWallet, tokensAllowed);
            WalletBalanceMaxNfts = balance > estimatedGas ? (int)((balance - estimatedGas) / mintPriceInWei) : 0;
            MaxNftsAllowed = Math.Min(WalletBalanceMaxNfts, MaxQuantity);
            CryptoNeededForMax = Web3.Convert.FromWei(CostOf(MaxQuantity));
            AdditionalCryptoNeededForMax = Web3.Convert.FromWei(Shortfall(MaxQuantity));
        }

        public string ShortName { get; }

        public BigInteger Balance { get; }

        public BigInteger MintPriceInWei { get; }

        public decimal CostPerNft => Web3.Convert.FromWei(MintPriceInWei);

        public BigInteger EstimatedGas { get; }

        /// <summary>
        /// The most this wallet may buy: its allowance, within the per-wallet limit.
        /// </summary>
        public int MaxQuantity { get; }

        /// <summary>
        /// How many NFTs the balance covers, gas included.
        /// </summary>
        public int WalletBalanceMaxNfts { get; }

        /// <summary>
        /// How many NFTs the wallet may buy and can pay for.
        /// </summary>
        public int MaxNftsAllowed { get; }

        public decimal CryptoNeededForMax { get; }

        public decimal AdditionalCryptoNeededForMax { get; }

        public decimal CryptoNeededForRequested { get; private set; }

        public decimal AdditionalCryptoNeededForRequested { get; private set; }

        public void UpdateAdditionalNeeded(int quantity)
        {
            CryptoNeededForRequested = Web3.Convert.FromWei(CostOf(quantity));
            AdditionalCryptoNeededForRequested = Web3.Convert.FromWei(Shortfall(quantity));
        }

        private BigInteger CostOf(int quantity) => quantity * MintPriceInWei + EstimatedGas;

        private BigInteger Shortfall(int quantity) => BigInteger.Max(CostOf(quantity) - Balance, BigInteger.Zero);
    }
}
