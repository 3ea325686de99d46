#!/usr/bin/env bash
# Starts the chain's node, the sale hub stand-in and the client, then prints the Chromium command.
# Arguments go to the hub stand-in, e.g. ./start.sh --Sale:StartTime=2030-01-01T00:00:00Z
set -euo pipefail
cd "$(dirname "$0")"
[ -x stubs/node_modules/.bin/ganache ] || npm ci --prefix stubs --no-audit --no-fund
# Bootstrap's stylesheet, from npm, beside the client's own static files.
install -D -m 644 stubs/node_modules/bootstrap/dist/css/bootstrap.min.css src/GarroLio/LunarMint/Blazor/Client/wwwroot/css/bootstrap.min.css
trap 'kill $(jobs -p) 2>/dev/null' EXIT
stubs/node_modules/.bin/ganache --server.host 127.0.0.1 --server.port 8545 --chain.chainId 1337 --wallet.deterministic --logging.quiet &
dotnet run --project stubs/hub -- "$@" &
dotnet run --project src/GarroLio/LunarMint/Blazor/Client --urls http://127.0.0.1:5000 &
until curl -sf -o /dev/null http://127.0.0.1:5000/ && curl -s -o /dev/null http://127.0.0.1:5100/; do sleep 1; done
echo
echo "Ready. Open the client with the MetaMask stand-in:"
echo "  chromium --load-extension=$PWD/stubs/metamask http://127.0.0.1:5000/"
wait
