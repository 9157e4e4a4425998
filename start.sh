#!/usr/bin/env bash
# Builds, starts the backend stand-in on a free loopback port, runs the app on the headless device against it,
# and stops the backend when the device quits. Commands are read from standard input (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build galnotix.sln -nologo -v q >&2
out=$(mktemp)
dotnet stubs/Backend/bin/Debug/net10.0/galnotix.Backend.dll 0 >"$out" &
backend=$!
trap 'kill $backend 2>/dev/null; rm -f "$out"' EXIT
until [ -s "$out" ]; do sleep 0.2; done
base=$(head -n 1 "$out")
GALNOTIX_API_BASE_ADDRESS="$base" GALNOTIX_UPDATE_URL="${base}updates/weldavo.json" GALNOTIX_P2P_BROADCAST_ADDRESS=127.0.0.1 \
    dotnet src/bin/Debug/net10.0/galnotix.dll
