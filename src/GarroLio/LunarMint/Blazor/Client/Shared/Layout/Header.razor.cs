/*
 * Keeps the header in step with the shared app state: it subscribes to PropertyChanged on
 * initialization and re-renders on every change.
 */
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.Components;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using CloudNimble.BlazorEssentials;
using CloudNimble.EasyAF.Core;
namespace GarroLio.LunarMint.Blazor.Client.Shared.Layout
{
    public partial class Header : ComponentBase, IDisposable
    {

        [Inject] private LunarAppState appState { get; set; }

        protected override async Task OnInitializedAsync()
        {
            appState.PropertyChanged += AppState_PropertyChanged;
        }

        private void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e) => StateHasChanged();

        public void Dispose()
        {
            // Unsubscribing here stops the app state from calling StateHasChanged on a disposed
            // header.
            appState.PropertyChanged -= AppState_PropertyChanged;
        }

    }

}
