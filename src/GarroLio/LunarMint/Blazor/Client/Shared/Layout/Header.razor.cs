using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

using CloudNimble.BlazorEssentials;
using CloudNimble.EasyAF.Core;
namespace GarroLio.LunarMint.Blazor.Client.Shared.Layout
{
    public partial class Header : ComponentBase
    {

        [Inject] private LunarAppState appState { get; set; }

        /// <summary>
        /// Re-renders the header whenever any app state property changes, for example the current
        /// nav item and page title.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            appState.PropertyChanged += (_, __) => StateHasChanged();
        }

        public void Dispose()
        {
            appState.PropertyChanged -= (_, __) => StateHasChanged();
        }

    }

}
