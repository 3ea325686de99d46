/*
 * Keeps the state shared across the client. It builds on AppStateBase, so each property set
 * through Set raises PropertyChanged only on a real change. StartSignalRHub drives it: it starts
 * the shared hub connection when needed and fetches the asset collection chain from the hub. It
 * then copies the chain id and the current and next sales into properties, and registers the user
 * unless only an update is asked for.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using CloudNimble.BlazorEssentials;
using GarroLio.Lunar.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using ZalraVia.BlazarChain.Core.Models;

namespace GarroLio.LunarMint.Blazor.Client.ViewModels
{
    /// <summary>
    /// The state the layouts and the view model share: the sale from the hub, the chain it runs
    /// on, the signed-in user and the nav items.
    /// </summary>
    public class LunarAppState : AppStateBase
    {
        private AssetCollectionChain assetCollectionChain;
        private int currentChainId;
        private AssetSaleSummary currentSale;
        private AssetSaleSummary nextSaleStatus;
        private ClaimsPrincipal claimsPrincipal;

        public LunarAppState(NavigationManager navigationManager, HubConnection hubConnection) : base(navigationManager)
        {
            HubConnection = hubConnection;
            // The one nav item has Url "/", so SetCurrentNavItem finds it only on the root page.
            NavItems.Add(new NavigationItem { Text = "Mint", Url = "/", PageTitle = "Mint" });
        }

        public HubConnection HubConnection { get; }

        /// <summary>
        /// The constructor does not set this. RefreshClaimsPrincipal reads it, so it has to be
        /// assigned before that call.
        /// </summary>
        public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        public AssetCollectionChain AssetCollectionChain
        {
            get => assetCollectionChain;
            set => Set(ref assetCollectionChain, value);
        }

        public ClaimsPrincipal ClaimsPrincipal
        {
            get => claimsPrincipal;
            set => Set(ref claimsPrincipal, value);
        }

        /// <summary>
        /// The chain id the sale runs on.
        /// </summary>
        public int CurrentChainId
        {
            get => currentChainId;
            set => Set(ref currentChainId, value);
        }

        public AssetSaleSummary CurrentSale
        {
            get => currentSale;
            set => Set(ref currentSale, value);
        }

        public AssetSaleSummary NextSaleStatus
        {
            get => nextSaleStatus;
            set => Set(ref nextSaleStatus, value);
        }

        public async Task RefreshClaimsPrincipal()
        {
            // Takes the User of the current authentication state. The provider registered in
            // Program gives a principal whose identity is not authenticated.
            ClaimsPrincipal = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        }

        /// <summary>
        /// Connects to the hub if needed and loads the sale; unless <paramref name="updateOnly"/>,
        /// registers the user too.
        /// </summary>
        public async Task StartSignalRHub(bool updateOnly)
        {
            // StartAsync runs only from the Disconnected state. A repeat call, such as one with
            // updateOnly true to refresh the sale, reuses the running connection.
            if (HubConnection.State == HubConnectionState.Disconnected)
            {
                await HubConnection.StartAsync();
            }

            var chain = await HubConnection.InvokeAsync<AssetCollectionChain>("ClientGetAssetCollectionChain");
            // The chain id is read before any property is set. A result without ChainNetwork
            // therefore throws here and leaves every property as it was.
            CurrentChainId = chain.ChainNetwork.ChainId;
            AssetCollectionChain = chain;
            CurrentSale = chain.CurrentSale;
            NextSaleStatus = chain.NextSale;

            if (!updateOnly)
            {
                // This invoke waits for the hub to finish the call and returns no value.
                await HubConnection.InvokeAsync("ClientRegisterUser");
            }
        }
    }
}
