/*
 * Builds one mint client per test, wired as the app wires it: a single SignalR hub connection
 * shared by LunarAppState and IndexViewModel, and a NodeMetaMask that answers wallet calls by
 * posting JSON-RPC to the local node. Start loads the hub state, points the double at the sale
 * chain's RPC URL and waits for registration. Connect and Mint then drive the view model as the
 * page's buttons do. Each step ends in Until, which waits on PropertyChanged for a given MintState
 * and fails with the current progress text after a timeout. Tests run one at a time because they
 * share the hub and the node.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using CloudNimble.EasyAF.Configuration;
using GarroLio.LunarMint.Blazor.Client.Services;
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using MetaMask.Blazor;
using MetaMask.Blazor.Enums;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    /// <summary>
    /// The client's parts joined as Program.cs joins them, against the hub stand-in and the node
    /// that test.sh starts, with a MetaMask double.
    /// </summary>
    public sealed class Client : IAsyncDisposable
    {
        /// <summary>
        /// Reads the client's own appsettings.json by a path relative to the test output folder, so
        /// the tests reach the same hub URL as the app.
        /// </summary>
        public static readonly string HubUrl = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "../../../../src/GarroLio/LunarMint/Blazor/Client/wwwroot/appsettings.json"))
            .Build()["HubUrl"];

        /// <summary>
        /// Shared by every client and by NodeMetaMask.Rpc, which creates its HttpClient here on
        /// each call.
        /// </summary>
        public static readonly IHttpClientFactory HttpClientFactory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

        public NodeMetaMask MetaMask { get; }
        public LunarAppState AppState { get; }
        public IndexViewModel ViewModel { get; }

        private Client(int account)
        {
            // The same connection object goes to both the app state and the view model, as the
            // app's registration gives them one.
            var hubConnection = new HubConnectionBuilder().WithUrl(HubUrl).Build();
            MetaMask = new NodeMetaMask(account);
            AppState = new LunarAppState(null, hubConnection);
            ViewModel = new IndexViewModel(MetaMask, new Web3Factory(HttpClientFactory), new NonceServiceFactory(), hubConnection, new ConfigurationBase(), AppState, null, HttpClientFactory);
        }

        /// <summary>
        /// Builds without starting, so a page can render its loading state before Start runs.
        /// </summary>
        public static Client Create(int account) => new Client(account);

        /// <summary>Starts as SimpleLayout does: the hub, the sale, the user's registration.</summary>
        public static async Task<Client> Start(int account)
        {
            var client = new Client(account);
            await client.Start();
            return client;
        }

        public async Task Start()
        {
            await AppState.StartSignalRHub(updateOnly: false);
            // This has to come after the hub start, because the RPC URL comes from the sale the
            // hub delivered. Until it is set, every NodeMetaMask call that goes to the node posts
            // to a null URL.
            MetaMask.NodeUrl = AppState.AssetCollectionChain.ChainNetwork.PrimaryRpcUrl;
            await Until(MintState.UserRegistered);
        }

        /// <summary>Connects the wallet as the Connect button does and waits for the cost.</summary>
        public async Task Connect(MintState expected = MintState.NftCalculationComplete)
        {
            await ViewModel.InitiateWalletConnection();
            await Until(expected);
        }

        /// <summary>Mints as the terms box and the Mint button do.</summary>
        public async Task Mint(int quantity, MintState expected = MintState.TransactionComplete)
        {
            // The quantity and the terms box are set before the deposit starts, since the mint is
            // refused without both.
            ViewModel.QuantityRequested = quantity;
            ViewModel.CurrentWalletStatus.IsTermsChecked = true;
            await ViewModel.InitiateDepositTransaction();
            await Until(expected);
        }

        /// <summary>
        /// Waits for a state change to <paramref name="state"/>. The view model's own handler,
        /// subscribed first, has built the progress text by the time this one runs.
        /// </summary>
        public async Task Until(MintState state, int seconds = 20)
        {
            // TrySetResult is used because the handler can fire many times once the state is
            // reached, and also after the check below.
            var reached = new TaskCompletionSource();
            PropertyChangedEventHandler handler = (_, _) => { if (ViewModel.MintState == state) reached.TrySetResult(); };
            // Subscribing before checking the current state means a change that lands between the
            // two is not missed.
            ViewModel.PropertyChanged += handler;
            if (ViewModel.MintState == state)
            {
                reached.TrySetResult();
            }
            // With the default of 20 seconds the delay is 20000 ms. Whichever task finishes first
            // decides the assert below.
            var finished = await Task.WhenAny(reached.Task, Task.Delay(seconds * 1000));
            // The handler is removed even on timeout, so later waits do not pile up handlers on
            // the view model.
            ViewModel.PropertyChanged -= handler;
            Assert.True(finished == reached.Task, $"Waited for {state}, still at {ViewModel.MintState}: {ViewModel.MintProgress.DisplayText}");
        }

        public async ValueTask DisposeAsync()
        {
            // The view model is disposed before the hub connection it listens to.
            ViewModel.Dispose();
            await AppState.HubConnection.DisposeAsync();
        }
    }

    /// <summary>
    /// A MetaMask double: answers as the wallet would and forwards JSON-RPC to the node. Its
    /// settings make it refuse, fail or answer otherwise.
    /// </summary>
    public class NodeMetaMask : IMetaMaskService
    {
        /// <summary>
        /// Account is an index into the node's eth_accounts list, so tests on different indexes use
        /// different wallets.
        /// </summary>
        public NodeMetaMask(int account)
        {
            Account = account;
        }

        public int Account { get; }
        public string NodeUrl { get; set; }
        public bool Installed { get; set; } = true;
        public bool DeclinesConnection { get; set; }
        public bool DeclinesTransactions { get; set; }
        /// <summary>
        /// When null, eth_getBalance goes to the node. An Exception is thrown instead, and any
        /// other value, such as a hex string, is returned as the balance.
        /// </summary>
        public object Balance { get; set; }
        /// <summary>
        /// When set, eth_sendTransaction returns this hash and never reaches the node.
        /// </summary>
        public string TransactionHash { get; set; }

        public ValueTask<bool> HasMetaMask() => ValueTask.FromResult(Installed);

        /// <summary>
        /// Always false, so the wallet is connected only through ConnectMetaMask.
        /// </summary>
        public ValueTask<bool> IsSiteConnected() => ValueTask.FromResult(false);

        /// <summary>
        /// Throws the kind of exception a JS interop call raises when the user refuses.
        /// </summary>
        public ValueTask ConnectMetaMask() => DeclinesConnection ? throw new JSException("User rejected the request.") : ValueTask.CompletedTask;

        public ValueTask ListenToEvents() => ValueTask.CompletedTask;

        /// <summary>
        /// An index past the end of the node's account list throws here.
        /// </summary>
        public async ValueTask<string> GetSelectedAddress() => (await Rpc("eth_accounts"))[Account].GetString();

        public async ValueTask<(long chainId, Chain chain)> GetSelectedChain()
        {
            // Convert.ToInt64 with base 16 accepts the 0x prefix, so for example "0x539" gives
            // 1337.
            var chainId = Convert.ToInt64((await Rpc("eth_chainId")).GetString(), 16);
            return (chainId, (Chain)chainId);
        }

        public async ValueTask<object> GenericRpc(string method, params object[] args)
        {
            // Only eth_getBalance consults the Balance override; every other method falls through.
            if (method == "eth_getBalance" && Balance != null)
            {
                return Balance is Exception exception ? throw exception : Balance;
            }
            if (method == "eth_sendTransaction" && (DeclinesTransactions || TransactionHash != null))
            {
                // A decline takes precedence over a set hash.
                return DeclinesTransactions ? throw new JSException("User denied the transaction.") : TransactionHash;
            }
            return await Rpc(method, args);
        }

        public async Task<JsonElement> Rpc(string method, params object[] args)
        {
            // This is a JSON-RPC 2.0 request with a fixed id of 1. The params array is sent under
            // the name params, which the @ prefix allows in C#.
            var response = await Client.HttpClientFactory.CreateClient().PostAsJsonAsync(NodeUrl, new { jsonrpc = "2.0", id = 1, method, @params = args });
            // If the node answers with an error object and no result, GetProperty throws
            // KeyNotFoundException.
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("result");
        }
    }
}
