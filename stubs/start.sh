#!/usr/bin/env bash
# Starts the vendor stand-in on 127.0.0.1:18080 and the iikoFront stand-in with the plugin, from the
# layout stubs/build.sh made in out/ (or the folder given).
set -euo pipefail
cd "$(dirname "$0")/.."
OUT=$(realpath -m "${1:-out}")
export MONO_IOMAP=all
mono "$OUT/VendorServer/VendorServer.exe" "$OUT/vendor" 18080 > "$OUT/vendor.log" 2>&1 &
VENDOR=$!
trap 'kill $VENDOR' EXIT
mono "$OUT/front/FrontHost.exe" "$OUT/front"
