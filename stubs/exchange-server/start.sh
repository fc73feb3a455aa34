#!/usr/bin/env bash
# Starts the stand-in Exchange server (server.py beside this file) in the foreground:
#   bash start.sh PORT USER PASSWORD MAILBOX.json
# It makes a self-signed certificate for localhost once, has Mono trust it (cert-sync --user), then serves
# https://localhost:PORT/EWS/Exchange.asmx for that one user, writing the mailbox to MAILBOX.json.
set -euo pipefail
[ $# -eq 4 ] || { echo "usage: bash start.sh PORT USER PASSWORD MAILBOX.json" >&2; exit 1; }
tls="${XDG_CACHE_HOME:-$HOME/.cache}/exchange-server-stub"
mkdir -p "$tls"
if [ ! -f "$tls/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$tls/key.pem" -out "$tls/cert.pem" 2>/dev/null
fi
cert-sync --user "$tls/cert.pem" >/dev/null
exec python3 "$(dirname "$0")/server.py" --port "$1" --user "$2" --password "$3" --mailbox "$4" --cert "$tls/cert.pem" --key "$tls/key.pem"
