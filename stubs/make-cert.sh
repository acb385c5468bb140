#!/usr/bin/env bash
# Makes the stand-ins' self-signed certificate for localhost and 127.0.0.1 (once) and prints its path.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/certs"
mkdir -p "$dir"
if [ ! -f "$dir/standin.crt" ] || [ ! -f "$dir/standin.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout "$dir/standin.key" -out "$dir/standin.crt" 2>/dev/null
fi
echo "$dir/standin.crt"
