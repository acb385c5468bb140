#!/usr/bin/env bash
# Starts the VCD, ZCM and ZVM stand-ins on 127.0.0.1 (ports in stubs/StandInServers/appsettings.json;
# override any setting with arguments such as --Zcm:Port=9990).
set -euo pipefail
cd "$(dirname "$0")"
SSL_CERT_FILE="$(bash stubs/make-cert.sh)"
export SSL_CERT_FILE
exec dotnet run --project stubs/StandInServers -- "$@"
