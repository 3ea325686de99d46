/*
 * Sends a Nethereum contract call through MetaMask's generic RPC as a raw eth_sendTransaction
 * request, after reading the nonce from the node.
 */
using System.Threading.Tasks;
using MetaMask.Blazor;
using Nethereum.Contracts;
using Nethereum.Hex.HexTypes;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.Services
{
    public static class MetaMaskServiceExtensions
    {
        /// <summary>
        /// Sends a contract function's transaction through MetaMask, which asks the user to approve
        /// it, and returns the transaction hash.
        /// </summary>
        public static async Task<string> SendTransaction<TFunction>(this IMetaMaskService metaMaskService, IWeb3 web3, INonceServiceFactory nonceServiceFactory, int chainId, string contractAddress, TFunction function) where TFunction : FunctionMessage, new()
        {
            // Asks the node for the next nonce of function.FromAddress. With NonceServiceFactory,
            // each call gets a new InMemoryNonceService, so nothing is cached between sends.
            var nonce = await nonceServiceFactory.Create(web3, function.FromAddress).GetNextNonceAsync();
            var input = function.CreateTransactionInput(contractAddress);
            // Numbers go as hex strings, so chainId 1 becomes "0x1". Value is null when the input
            // has none, and no gas field is sent.
            var transaction = new
            {
                from = input.From,
                to = input.To,
                data = input.Data,
                value = input.Value?.HexValue,
                nonce = nonce.HexValue,
                chainId = new HexBigInteger(chainId).HexValue
            };
            // The RPC result is turned into the transaction hash string.
            return (await metaMaskService.GenericRpc("eth_sendTransaction", transaction)).ToString();
        }
    }
}
