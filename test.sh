#!/usr/bin/env bash
# The project's test command: installs the node package, starts the chain's node and the sale hub
# stand-in, then runs the tests. Stop ./start.sh first: the tests use the same addresses.
set -euo pipefail
cd "$(dirname "$0")"
if curl -s -o /dev/null http://127.0.0.1:5100/; then echo "127.0.0.1:5100 is in use: stop ./start.sh first." >&2; exit 1; fi
npm ci --prefix stubs --no-audit --no-fund >/dev/null
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
stubs/node_modules/.bin/ganache --server.host 127.0.0.1 --server.port 8545 --chain.chainId 1337 --wallet.deterministic --logging.quiet >/dev/null &
rpc='{"jsonrpc":"2.0","id":1,"method":"eth_accounts","params":[]}'
until accounts=$(curl -sf -H 'Content-Type: application/json' -d "$rpc" http://127.0.0.1:8545); do sleep 1; done
# Every node account but the last is on the allowlist; the tests use the last as one that is not.
allowlist=(); i=0
for account in $(grep -o '0x[0-9a-f]\{40\}' <<<"$accounts" | head -n 9); do allowlist+=("--Sale:Allowlist:$i=$account"); i=$((i + 1)); done
dotnet build stubs/hub -v q -nologo >/dev/null
dotnet run --no-build --project stubs/hub -- --Sale:ReceiptPollMilliseconds=100 "${allowlist[@]}" >/dev/null &
until curl -s -o /dev/null http://127.0.0.1:5100/; do sleep 1; done
dotnet test tests/GarroLio.LunarMint.Blazor.Client.Tests.csproj
