#!/usr/bin/env bash
# Builds everything and runs all tests on this machine: bash test.sh
# Starts the services the tests use (scripts/), runs every test project of the solution
# under Xvfb (the desktop programs open real windows) and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
mkdir -p .run
export XDG_CONFIG_HOME="$PWD/.run/config"

dotnet build BarcodeScanner.sln -c Release -nologo -v q || exit 1

# services the tests use: each script's "start" runs before the tests, its "stop" at exit
started=()
service() { bash "$1" start || exit 1; started+=("$1"); }
trap 'for s in "${started[@]}"; do bash "$s" stop; done' EXIT
service scripts/servers.sh
service scripts/db.sh

# -noreset: Xvfb resets when its last client leaves, and a program that connects during the reset
# gets "Could not open display" (Mono's WinForms closes one display connection before it opens its own)
xvfb-run -a -s "-screen 0 1280x800x24 -noreset" dotnet test BarcodeScanner.sln -c Release --no-build -nologo 2>&1 | tee .run/test.log
status=${PIPESTATUS[0]}

python3 - .run/test.log "$status" <<'PY'
import re, sys
text = open(sys.argv[1], encoding="utf-8", errors="replace").read()
passed = failed = 0
for m in re.finditer(r"(?:Passed|Failed)!\s+-\s+Failed:\s+(\d+),\s+Passed:\s+(\d+)", text):
    failed += int(m.group(1)); passed += int(m.group(2))
if sys.argv[2] != "0" and failed == 0:
    failed = 1  # a test host or build step failed without a count
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
