#!/usr/bin/env bash
# Starts the ECC.API stand-in on localhost:5080 (the app's default address), then the app on the
# phone stand-in, which prints the login page it shows; the ECC.API stand-in stops when it ends.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build CalviTra.Mobile.slnx -v quiet -nologo

dotnet stubs/EccApi/bin/Debug/net10.0/EccApi.dll --urls http://localhost:5080 --Logging:LogLevel:Default=Warning &
ecc=$!
trap 'kill $ecc' EXIT

for _ in $(seq 50); do
    curl -sf http://localhost:5080/api/empresas > /dev/null && break
    sleep 0.2
done

dotnet stubs/Plataforma/bin/Debug/net10.0/Plataforma.dll
