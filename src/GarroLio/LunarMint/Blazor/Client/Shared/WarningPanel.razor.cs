/*
 * Renders a panel whose background and text classes follow its Severity: Error maps to danger,
 * Warning to warning, and any other value to info.
 */
using GarroLio.LunarMint.Blazor.Client.Models;
using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class WarningPanel : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool IsVisible { get; set; } = false;

        [Parameter]
        public Severity Severity { get; set; }

        /// <summary>
        /// Any Severity other than Error or Warning, including values outside the enum's defined
        /// members, gets the info background.
        /// </summary>
        private string GetBackgroundClass()
        {
            switch (Severity)
            {
                case Severity.Error:
                    return "bg-light-danger";
                case Severity.Warning:
                    return "bg-light-warning";
                default:
                    return "bg-light-info";
            }
        }

        /// <summary>
        /// Uses the same cases as GetBackgroundClass, so text and background always share a colour
        /// for a given Severity.
        /// </summary>
        private string GetTextClass()
        {
            switch (Severity)
            {
                case Severity.Error:
                    return "text-danger";
                case Severity.Warning:
                    return "text-warning";
                default:
                    return "text-info";
            }
        }

    }
}
