#!/usr/bin/env bash
# Builds the solution and lays out a runnable iikoFront stand-in in out/ (or the folder given):
#   front/   FrontHost.exe, Plugins/SamplePlugin/ (plugin, settings.json, PluginInstance/), CashServer/
#   vendor/  what the vendor stand-in serves: rules.json, the partners page, Updater_1_0_0_0.zip
#   VendorServer/  the vendor stand-in
set -euo pipefail
cd "$(dirname "$0")/.."
OUT=$(realpath -m "${1:-out}")
B=bin/Release/net48
dotnet build SamplePlugin.sln -c Release -nologo -v q
rm -rf "$OUT"
mkdir -p "$OUT/front/Plugins/SamplePlugin/PluginInstance" "$OUT/front/CashServer" "$OUT/vendor" "$OUT/VendorServer"
cp -r stubs/FrontHost/$B/. "$OUT/front/"
cp -r Get.Front.SamplePlugin/$B/. "$OUT/front/Plugins/SamplePlugin/"
cp -r PluginInstance/$B/. "$OUT/front/Plugins/SamplePlugin/PluginInstance/"
cp stubs/data/settings.json "$OUT/front/Plugins/SamplePlugin/"
cp stubs/data/terminal.json stubs/data/config.xml "$OUT/front/CashServer/"
cp -r stubs/VendorServer/$B/. "$OUT/VendorServer/"
cp stubs/data/vendor/* "$OUT/vendor/"
(cd stubs/Updater/$B && python3 -m zipfile -c "$OUT/vendor/Updater_1_0_0_0.zip" Updater.exe)
echo "Laid out in $OUT"
