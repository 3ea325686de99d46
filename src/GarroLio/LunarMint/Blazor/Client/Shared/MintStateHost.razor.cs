/*
 * Collects the state panels nested inside it so it can tell which mint states have a panel. Panels
 * register themselves, and each registration re-renders the host.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{

    public partial class MintStateHost : ComponentBase
    {

        public List<MintStatePanelBase> Panels { get; private set; } = new List<MintStatePanelBase>();

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public MintState CurrentState { get; set; }

        [Parameter]
        public bool IsCorrectChain { get; set; }

        public bool HasMintState(MintState mintState)
        {
            // Only MintStatePanel instances are checked, so other panel types never match a state.
            return Panels.OfType<MintStatePanel>().Any(c => c.VisibleState == mintState);
        }

        internal void AddPanel(MintStatePanelBase panel)
        {
            Panels.Add(panel);
            StateHasChanged();
        }

    }
}
