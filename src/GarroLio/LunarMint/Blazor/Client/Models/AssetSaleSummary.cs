using System;

namespace GarroLio.Lunar.Core.Models
{
    /// <summary>
    /// A sale of an asset collection, as the hub reports it.
    /// </summary>
    public class AssetSaleSummary
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// The price of one NFT, in the chain's currency (ether).
        /// </summary>
        public decimal? MintPrice { get; set; }

        public int MaxPurchasePerWallet { get; set; }

        /// <summary>
        /// When the sale starts; null when it is not set.
        /// </summary>
        public DateTimeOffset? NextDate { get; set; }

        /// <summary>
        /// Whether a countdown to <see cref="NextDate"/> runs.
        /// </summary>
        public bool RequiresTimer { get; set; }
    }
}
