/*
 * Connects the main layout to the shared app state. Each parameter update marks the current
 * navigation item. Initialization gives the state a callback that re-renders this layout and the
 * authentication provider, and then refreshes the claims principal.
 */
using CloudNimble.BlazorEssentials;
using GarroLio.Lunar.Core.Models;
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Nethereum.Contracts.ContractHandlers;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Util;
using Nethereum.Web3;
using System;
using System.Numerics;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class MainLayout : LayoutComponentBase
    {

        [Inject] private IndexViewModel viewModel { get; set; }

        [Inject] private IJSRuntime JS { get; set; }

        [CascadingParameter] private Task<AuthenticationState> authenticationStateTask { get; set; }

        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject] private NavigationManager navManager { get; set; }

        [Inject] private LunarAppState appState { get; set; }

        protected override void OnParametersSet()
        {
            // Runs each time the layout gets new parameters, such as a new Body after navigation,
            // so the marked nav item follows the current page.
            appState.SetCurrentNavItem();
        }

        protected override async Task OnInitializedAsync()
        {
            // This assignment replaces any earlier callback, so the app state re-renders whichever
            // layout was initialized last.
            appState.StateHasChanged.Action = StateHasChanged;
            appState.AuthenticationStateProvider = AuthenticationStateProvider;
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
