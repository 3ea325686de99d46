/*
 * Starts the WebAssembly client: it mounts App on the #app element, registers the services, then
 * builds and runs the host. Every service is registered as scoped, which in a browser app means
 * one instance for the app's life. The view model, LunarAppState and the services therefore share
 * one HubConnection.
 */
using System.Threading.Tasks;
using CloudNimble.EasyAF.Configuration;
using GarroLio.LunarMint.Blazor.Client.Services;
using GarroLio.LunarMint.Blazor.Client.ViewModels;
using LunarMint.Stubs;
using MetaMask.Blazor;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace GarroLio.LunarMint.Blazor.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");

            // The connection is only built here, from the HubUrl setting.
            // LunarAppState.StartSignalRHub starts it.
            builder.Services.AddScoped(_ => new HubConnectionBuilder().WithUrl(builder.Configuration["HubUrl"]).Build());
            builder.Services.AddScoped<IMetaMaskService, MetaMaskService>();
            builder.Services.AddScoped<IWeb3Factory, Web3Factory>();
            builder.Services.AddScoped<INonceServiceFactory, NonceServiceFactory>();
            builder.Services.AddScoped<ConfigurationBase>();
            builder.Services.AddScoped<LunarAppState>();
            builder.Services.AddScoped<IndexViewModel>();
            // Supplies the IHttpClientFactory that Web3Factory needs.
            builder.Services.AddHttpClient();
            builder.Services.AddAuthorizationCore();
            builder.Services.AddScoped<AuthenticationStateProvider, AnonymousAuthenticationStateProvider>();
            builder.Services.AddRadzenComponents();

            await builder.Build().RunAsync();
        }
    }
}
