using System;
using System.Net.Http;
using Nethereum.JsonRpc.Client;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.Services
{
    public interface IWeb3Factory
    {
        IWeb3 Create(string rpcUrl);
    }

    /// <summary>
    /// Builds Web3 on an HttpClient from the factory, which the browser can send.
    /// </summary>
    public class Web3Factory : IWeb3Factory
    {
        private readonly IHttpClientFactory httpClientFactory;

        public Web3Factory(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }

        public IWeb3 Create(string rpcUrl) => new Web3(new RpcClient(new Uri(rpcUrl), httpClientFactory.CreateClient()));
    }
}
