#!/usr/bin/env bash
# Starts the app from host/ with the shop stand-in beside it: ./run.sh [LINK]
# BELNONO_DATA names the data folder (default ./data); BELNONO_PICK_FILE the file the user picks.
set -euo pipefail
cd "$(dirname "$0")"
export BELNONO_DATA="${BELNONO_DATA:-$PWD/data}"
mkdir -p "$BELNONO_DATA"
dotnet build Belnono.slnx -v q -nologo > /dev/null
export SHOP_TOKEN="$(sed -n 's/.*"wp_auth_token": "\(.*\)".*/\1/p' host/Assets/build_config.json)"
SHOP_URL="${SHOP_URL:-http://127.0.0.1:5080}"
dotnet stubs/ShopServer/bin/Debug/net10.0/ShopServer.dll "$SHOP_URL" > "$BELNONO_DATA/shop.log" 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
[ -f "$BELNONO_DATA/remote_config.json" ] || echo "{ \"base_url_crm\": \"$SHOP_URL/customers\" }" > "$BELNONO_DATA/remote_config.json"
dotnet host/bin/Debug/net10.0/Belnono.Host.dll "$@"
