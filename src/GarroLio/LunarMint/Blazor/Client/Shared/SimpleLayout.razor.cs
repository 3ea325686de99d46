/*
 * Does the same wiring as the main layout, and also starts the app state's SignalR hub before
 * refreshing the claims principal. Parameter updates mark the current navigation item.
 * Initialization gives the state a re-render callback and the authentication provider.
 */
using CloudNimble.BlazorEssentials;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Web3;
using System;
using GarroLio.Lunar.Core.Models;
using System.Numerics;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Nethereum.Util;
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class SimpleLayout : LayoutComponentBase
    {

        [Inject] private IndexViewModel viewModel { get; set; }

        [Inject] private IJSRuntime JS { get; set; }

        [CascadingParameter] private Task<AuthenticationState> authenticationStateTask { get; set; }

        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject] private NavigationManager navManager { get; set; }

        [Inject] private LunarAppState appState { get; set; }

        protected override void OnParametersSet()
        {
            // Runs each time the layout gets new parameters, such as a new Body on navigation, so
            // the marked nav item follows the page.
            appState.SetCurrentNavItem();
        }

        protected override async Task OnInitializedAsync()
        {
            appState.StateHasChanged.Action = StateHasChanged;
            appState.AuthenticationStateProvider = AuthenticationStateProvider;
            // The hub start is awaited, so the claims refresh runs only after it completes. An
            // exception here skips that refresh.
            await appState.StartSignalRHub(updateOnly: false);
            await appState.RefreshClaimsPrincipal();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                //Add anything that won't play nicely with pre-render in this block.
            }
        }

        public void Dispose()
        {
        }

    }
}
