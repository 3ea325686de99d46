// Stand-in for the MetaMask.Blazor package's script: every call goes to window.ethereum.
export const hasMetaMask = () => !!window.ethereum;

export const request = (method, params) => window.ethereum.request({ method, params });

let dotNet;
export function listen(listener) {
    if (!dotNet) {
        window.ethereum.on('accountsChanged', accounts => dotNet.invokeMethodAsync('OnAccountsChanged', accounts[0] || ''));
        window.ethereum.on('chainChanged', chainId => dotNet.invokeMethodAsync('OnChainChanged', chainId));
    }
    dotNet = listener;
}
