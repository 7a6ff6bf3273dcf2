#!/usr/bin/env bash
# Starts the example host on http://127.0.0.1:5000 with the gateway stand-ins on loopback:
# v1 on port 8081 and v2 on port 8082, with the keys of appsettings.json. Ctrl+C stops all three.
set -euo pipefail
cd "$(dirname "$0")/.."
export Abp__Telemetry__IsEnabled=false
(cd example && npm ci --no-audit --no-fund)
dotnet build
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet run --no-build --project stubs/EvolutionApi -- --Version V1 --ApiKey example-v1-key --urls http://127.0.0.1:8081 &
dotnet run --no-build --project stubs/EvolutionApi -- --Version V2 --ApiKey example-v2-key --urls http://127.0.0.1:8082 &
cd example && dotnet run --no-build -- --urls http://127.0.0.1:5000
