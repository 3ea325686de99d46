using GarroLio.LunarMint.Blazor.Client.Models;
using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    /// <summary>
    /// Displays an informational, warning, or error block that explains the current state of the mint.
    /// </summary>
    public partial class MintProgressPanel : MintStatePanelBase
    {

        /// <summary>
        /// Supplies the severity and display text; a Progress severity renders a full animated bar,
        /// and any other severity renders a WarningPanel.
        /// </summary>
        [Parameter]
        public MintProgress MintProgress { get; set; }

        [Parameter]
        public MintState CurrentMintState { get; set; }

        /// <summary>
        /// When null, the panel shows for any severity; otherwise it shows only when it matches
        /// MintProgress.Severity.
        /// </summary>
        [Parameter]
        public Severity? VisibleSeverity { get; set; }

    }
}
