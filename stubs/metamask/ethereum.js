// Stand-in for the MetaMask browser extension: defines window.ethereum in the page and forwards
// JSON-RPC to the chain's node. It asks with confirm() before connecting and before sending a
// transaction, as MetaMask asks its user. The connected account (and the node, after
// switchNode) are kept in the page's localStorage, so a reload stays connected.
(() => {
    const NODE_URL = 'http://127.0.0.1:8545';
    const FIRST_ACCOUNT = 1; // the node account that connecting selects
    const ACCOUNT_KEY = 'metamask-stand-in-account';
    const NODE_KEY = 'metamask-stand-in-node';
    const listeners = { accountsChanged: [], chainChanged: [] };
    let requestId = 0;

    async function rpc(method, params) {
        const response = await fetch(localStorage.getItem(NODE_KEY) || NODE_URL, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json' },
            body: JSON.stringify({ jsonrpc: '2.0', id: ++requestId, method, params: params || [] })
        });
        const body = await response.json();
        if (body.error) {
            throw Object.assign(new Error(body.error.message), { code: body.error.code });
        }
        return body.result;
    }

    const rejected = () => Object.assign(new Error('MetaMask Tx Signature: User denied the request.'), { code: 4001 });
    const accounts = () => localStorage.getItem(ACCOUNT_KEY) ? [localStorage.getItem(ACCOUNT_KEY)] : [];
    const emit = (event, value) => listeners[event].forEach(listener => listener(value));

    async function selectAccount(index) {
        if (index === null) {
            localStorage.removeItem(ACCOUNT_KEY);
        } else {
            localStorage.setItem(ACCOUNT_KEY, (await rpc('eth_accounts'))[index]);
        }
        emit('accountsChanged', accounts());
    }

    window.ethereum = {
        isMetaMask: true,

        async request({ method, params }) {
            switch (method) {
                case 'eth_accounts':
                    return accounts();
                case 'eth_requestAccounts':
                    if (accounts().length === 0) {
                        if (!confirm(`MetaMask: connect ${location.origin} to your account?`)) {
                            throw rejected();
                        }
                        await selectAccount(FIRST_ACCOUNT);
                    }
                    return accounts();
                case 'eth_sendTransaction': {
                    const { from, to, value } = params[0];
                    const ether = Number(BigInt(value || '0x0')) / 1e18;
                    if (!confirm(`MetaMask: send ${ether} ETH from ${from} to ${to}?`)) {
                        throw rejected();
                    }
                    return rpc(method, params);
                }
                default:
                    return rpc(method, params);
            }
        },

        on(event, listener) {
            listeners[event].push(listener);
        },

        removeListener(event, listener) {
            listeners[event] = listeners[event].filter(l => l !== listener);
        },

        /** The account menu: selects node account `index` (0-9), or disconnects for null. */
        switchAccount(index) {
            return selectAccount(index);
        },

        /** The network menu: uses the node at `url` from now on. */
        async switchNode(url) {
            localStorage.setItem(NODE_KEY, url);
            emit('chainChanged', await rpc('eth_chainId'));
        }
    };
})();
