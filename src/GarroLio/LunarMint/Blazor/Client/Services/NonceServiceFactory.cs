using Nethereum.RPC.NonceServices;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.Services
{
    public interface INonceServiceFactory
    {
        INonceService Create(IWeb3 web3, string address);
    }

    /// <summary>
    /// Reads an address's next nonce from the chain.
    /// </summary>
    public class NonceServiceFactory : INonceServiceFactory
    {
        public INonceService Create(IWeb3 web3, string address) => new InMemoryNonceService(address, web3.Client);
    }
}
