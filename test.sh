#!/usr/bin/env bash
# Builds the whole solution and runs every test; the stand-in servers that the tests start serve
# the certificate that SSL_CERT_FILE names, so the clients trust it.
set -euo pipefail
cd "$(dirname "$0")"
SSL_CERT_FILE="$(bash stubs/make-cert.sh)"
export SSL_CERT_FILE
dotnet build QualeMex.slnx
dotnet test QualeMex.slnx --no-build
