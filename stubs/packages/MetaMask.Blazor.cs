// Stand-in for the MetaMask.Blazor package (not served here): the members the client calls,
// done through window.ethereum by JS interop (wwwroot/metaMask.js).
using System;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using MetaMask.Blazor.Enums;
using Microsoft.JSInterop;

namespace MetaMask.Blazor.Enums
{
    /// <summary>Chains by their chain id.</summary>
    public enum Chain
    {
        Unknown = 0,
        MainNet = 1,
        Localhost = 1337
    }
}

namespace MetaMask.Blazor
{
    public interface IMetaMaskService
    {
        static event Func<string, Task> AccountChangedEvent;

        static event Func<(long, Chain), Task> ChainChangedEvent;

        internal static Task RaiseAccountChanged(string account) => AccountChangedEvent?.Invoke(account) ?? Task.CompletedTask;

        internal static Task RaiseChainChanged(long chainId) => ChainChangedEvent?.Invoke((chainId, (Chain)chainId)) ?? Task.CompletedTask;

        ValueTask<bool> HasMetaMask();

        ValueTask<bool> IsSiteConnected();

        ValueTask ConnectMetaMask();

        ValueTask ListenToEvents();

        ValueTask<string> GetSelectedAddress();

        ValueTask<(long chainId, Chain chain)> GetSelectedChain();

        ValueTask<object> GenericRpc(string method, params object[] args);
    }

    public class MetaMaskService : IMetaMaskService, IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> module;
        private DotNetObjectReference<MetaMaskService> listener;

        public MetaMaskService(IJSRuntime jsRuntime)
        {
            module = new(() => jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/LunarMint.Stubs/metaMask.js").AsTask());
        }

        public async ValueTask<bool> HasMetaMask() => await (await module.Value).InvokeAsync<bool>("hasMetaMask");

        public async ValueTask<bool> IsSiteConnected() => (await Request<string[]>("eth_accounts")).Length > 0;

        public async ValueTask ConnectMetaMask() => await Request<string[]>("eth_requestAccounts");

        public async ValueTask ListenToEvents()
        {
            listener ??= DotNetObjectReference.Create(this);
            await (await module.Value).InvokeVoidAsync("listen", listener);
        }

        public async ValueTask<string> GetSelectedAddress() => (await Request<string[]>("eth_accounts"))[0];

        public async ValueTask<(long chainId, Chain chain)> GetSelectedChain()
        {
            var chainId = ParseChainId(await Request<string>("eth_chainId"));
            return (chainId, (Chain)chainId);
        }

        public async ValueTask<object> GenericRpc(string method, params object[] args) => await Request<JsonElement>(method, args);

        [JSInvokable]
        public Task OnAccountsChanged(string account) => IMetaMaskService.RaiseAccountChanged(account);

        [JSInvokable]
        public Task OnChainChanged(string chainId) => IMetaMaskService.RaiseChainChanged(ParseChainId(chainId));

        public async ValueTask DisposeAsync()
        {
            listener?.Dispose();
            if (module.IsValueCreated)
            {
                await (await module.Value).DisposeAsync();
            }
        }

        private async ValueTask<T> Request<T>(string method, params object[] args) => await (await module.Value).InvokeAsync<T>("request", method, args);

        private static long ParseChainId(string hex) => long.Parse(hex.Substring(2), NumberStyles.HexNumber);
    }
}
