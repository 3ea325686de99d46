/*
 * A panel tied to one mint state, matched by the host's HasMintState.
 */
using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class MintStatePanel : MintStatePanelBase
    {

        [Parameter]
        public MintState VisibleState { get; set; }

    }
}
