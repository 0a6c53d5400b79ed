#!/usr/bin/env bash
# Starts the phone app (its Android head) on the stand-in Android host of stubs/Android, with the
# cloud backend and PC peer stand-ins running (scripts/servers.sh) and the app pointed at them
# (its time server too: nothing answers on 127.0.0.1).
# The screen is shown as text; input lines come from standard input ("quit" ends). README: "Phone app".
# Usage: bash scripts/phone.sh
set -eu
cd "$(dirname "$0")/.."
for project in BarcodeScanner.Droid/BarcodeScanner.Droid.csproj stubs/Android/Launcher/Launcher.csproj \
               stubs/Backend/Backend.csproj stubs/PcPeer/PcPeer.csproj; do
  dotnet build "$project" -c Release -nologo -v q >/dev/null
done
# Servers that this run starts are stopped when the app ends.
running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
running .run/backend/server.pid && running .run/pcpeer/server.pid || trap 'bash scripts/servers.sh stop' EXIT
bash scripts/servers.sh start
dotnet stubs/Android/Launcher/bin/Release/net10.0/android-host.dll \
  --pref ApiUri=http://127.0.0.1:${BACKEND_PORT:-7071}/ --pref ServerIP=127.0.0.1 --pref Port=${PCPEER_PORT:-11000} \
  --pref TimeServer=127.0.0.1 \
  BarcodeScanner.Droid/bin/Release/net10.0/BarcodeScanner.Droid.dll
