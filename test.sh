#!/usr/bin/env bash
# The project's test command: installs the node package, starts the chain's node, runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
npm ci --prefix stubs --no-audit --no-fund >/dev/null
stubs/node_modules/.bin/ganache --server.host 127.0.0.1 --server.port 8545 --chain.chainId 1337 --wallet.deterministic --logging.quiet >/tmp/lunar-ganache.log 2>&1 &
node_pid=$!
trap 'kill $node_pid 2>/dev/null || true' EXIT
dotnet test tests/GarroLio.LunarMint.Blazor.Client.Tests.csproj
