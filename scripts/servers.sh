#!/usr/bin/env bash
# The phone app's two servers, as built by test.sh (stubs/Backend, stubs/PcPeer), on 127.0.0.1:
# the cloud backend on $BACKEND_PORT (7071), data in .run/backend; the PC peer on $PCPEER_PORT (11000),
# its barcode master .run/pcpeer/barcode-master.json, pushed lists in .run/pcpeer/pushed.
# Usage: bash scripts/servers.sh start|stop
set -u
cd "$(dirname "$0")/.."
R="$PWD/.run"
BACKEND_PORT=${BACKEND_PORT:-7071}
PCPEER_PORT=${PCPEER_PORT:-11000}
listens() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# run NAME PORT ARGS...: starts stubs/NAME's dll unless its pid file names a live process
run() {
  local name=$1 port=$2 dir="$R/$(echo "$1" | tr A-Z a-z)"; shift 2
  mkdir -p "$dir"
  if [ -f "$dir/server.pid" ] && kill -0 "$(cat "$dir/server.pid")" 2>/dev/null; then return 0; fi
  if listens "$port"; then echo "servers.sh: port $port is taken by another server" >&2; return 1; fi
  dotnet "stubs/$name/bin/Release/net10.0/$name.dll" "$port" "$@" >"$dir/server.log" 2>&1 &
  echo $! >"$dir/server.pid"
  for _ in $(seq 60); do listens "$port" && return 0; sleep 0.5; done
  echo "servers.sh: $name did not start, see $dir/server.log" >&2; return 1
}

case "${1:-}" in
start)
  run Backend "$BACKEND_PORT" "$R/backend" || exit 1
  run PcPeer "$PCPEER_PORT" "$R/pcpeer/barcode-master.json" "$R/pcpeer/pushed" || exit 1
  ;;
stop)
  for f in "$R/backend/server.pid" "$R/pcpeer/server.pid"; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
  done
  ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2
  ;;
esac
