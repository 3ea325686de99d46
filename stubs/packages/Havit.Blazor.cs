// Stand-in for the Havit.Blazor.Components.Web.Bootstrap package (not served here): a Bootstrap
// progress bar and its container.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Havit.Blazor.Components.Web.Bootstrap
{
    /// <summary>
    /// This stub has only None and Primary. The package's ThemeColor also has the other Bootstrap
    /// colours, such as Secondary, Success and Danger.
    /// </summary>
    public enum ThemeColor
    {
        None,
        Primary
    }

    public class HxProgress : ComponentBase
    {
        [Parameter] public bool Animated { get; set; }

        [Parameter] public float MinValue { get; set; }

        [Parameter] public float MaxValue { get; set; } = 100;

        [Parameter] public string CssClass { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"progress {CssClass}");
            builder.OpenComponent<CascadingValue<HxProgress>>(2);
            builder.AddComponentParameter(3, "Value", this);
            builder.AddComponentParameter(4, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    public class HxProgressBar : ComponentBase
    {
        [CascadingParameter] public HxProgress Progress { get; set; }

        [Parameter] public float Value { get; set; }

        [Parameter] public ThemeColor Color { get; set; }

        [Parameter] public string Label { get; set; }

        [Parameter] public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var width = 100 * (Value - Progress.MinValue) / (Progress.MaxValue - Progress.MinValue);
            var animated = Progress.Animated ? " progress-bar-striped progress-bar-animated" : "";
            var color = Color == ThemeColor.None ? "" : $" bg-{Color.ToString().ToLowerInvariant()}";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"progress-bar{animated}{color} {CssClass}");
            builder.AddAttribute(2, "role", "progressbar");
            builder.AddAttribute(3, "style", $"width: {width.ToString(CultureInfo.InvariantCulture)}%");
            builder.AddContent(4, Label);
            builder.CloseElement();
        }
    }
}
