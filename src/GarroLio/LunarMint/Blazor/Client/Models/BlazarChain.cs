using System;
using GarroLio.Lunar.Core.Models;
using Nethereum.Contracts;
using Nethereum.ABI.FunctionEncoding.Attributes;

namespace ZalraVia.BlazarChain.Core.Models
{
    // The payloads that the client and the sale's hub exchange.

    public class WalletRegistrationResult
    {
        public bool WasSuccessful { get; set; }

        public string Address { get; set; }
    }

    public class TokenIssuedResult
    {
        public bool Success { get; set; }

        public int TokenId { get; set; }
    }

    public static class NethereumFunctions
    {
        /// <summary>
        /// The sale contract's payable deposit(); the value sent pays for the reserved NFTs.
        /// </summary>
        [Function("deposit")]
        public class DepositFunction : FunctionMessage
        {
        }
    }

    public class ChainNetwork
    {
        public int ChainId { get; set; }

        public string DisplayName { get; set; }

        public string ShortName { get; set; }

        public string PrimaryRpcUrl { get; set; }
    }

    public class AssetCollection
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// An asset collection on one chain, with its sales.
    /// </summary>
    public class AssetCollectionChain
    {
        public Guid Id { get; set; }

        public string ContractAddress { get; set; }

        public ChainNetwork ChainNetwork { get; set; }

        public AssetCollection AssetCollection { get; set; }

        public AssetSaleSummary CurrentSale { get; set; }

        public AssetSaleSummary NextSale { get; set; }
    }
}
