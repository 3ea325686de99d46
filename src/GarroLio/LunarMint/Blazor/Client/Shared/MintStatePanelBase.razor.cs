/*
 * Registers each panel with the MintStateHost cascaded to it when the panel initializes, so the
 * host's list fills as panels are built.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    /// <summary>
    /// Base class for components that enclose mint state instructions.
    /// </summary>
    public partial class MintStatePanelBase : ComponentBase
    {

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [CascadingParameter]
        public MintStateHost Parent { get; set; }

        protected override void OnInitialized()
        {
            

            // A panel placed outside a host throws here, before any registration.
            if (Parent == null)
            {
                throw new ArgumentNullException(nameof(Parent), "MintStatePanel must exist within a MintStateHost.");
            }
            base.OnInitialized();

            // The Contains check keeps a panel from being listed twice.
            if (!Parent.Panels.Contains(this))
            {
                Parent.AddPanel(this);
            }
        }

    }
}
