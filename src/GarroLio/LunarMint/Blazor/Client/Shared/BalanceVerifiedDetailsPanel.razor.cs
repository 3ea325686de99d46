using GarroLio.LunarMint.Blazor.Client.Models;
using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    /// <summary>
    /// Displays the verified wallet balance and the cost breakdown for the requested NFTs.
    /// </summary>
    public partial class BalanceVerifiedDetailsPanel : ComponentBase
    {

        /// <summary>
        /// The <see cref="WalletStatus"/> for the connected wallet.
        /// </summary>
        [Parameter]
        public WalletStatus CurrentWalletStatus { get; set; }

        /// <summary>
        /// Number of NFTs asked for; the markup multiplies it by the per-NFT cost to show the
        /// breakdown line.
        /// </summary>
        [Parameter]
        public int TokensRequested { get; set; }
    }
}
