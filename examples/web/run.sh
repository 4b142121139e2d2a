#!/usr/bin/env bash
# Builds part 003 and the host, copies them into this application's bin/, makes the signing key
# pfx/bm.pfx once, and serves the application on 127.0.0.1 (port as the first argument, 8080 by default).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../../003_Fly/003_Fly.csproj"
dotnet build "$here/Host/Host.csproj"
mkdir -p "$here/bin" "$here/pfx"
cp "$here"/../../003_Fly/bin/Debug/net48/*.dll "$here/Host/bin/Debug/net48/Host.exe" "$here/bin/"
if [ ! -f "$here/pfx/bm.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Example Signer" \
    -keyout "$here/pfx/bm.key" -out "$here/pfx/bm.crt"
  openssl pkcs12 -export -in "$here/pfx/bm.crt" -inkey "$here/pfx/bm.key" -out "$here/pfx/bm.pfx" \
    -passout 'pass:<certificate-password>' -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
MONO_IOMAP=all exec mono "$here/bin/Host.exe" "$here" "${1:-8080}"
