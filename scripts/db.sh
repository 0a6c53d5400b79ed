#!/usr/bin/env bash
# The ODBC login's server: MariaDB (Debian) on 127.0.0.1:3306, data in .run/mariadb, root password "scanner".
# Usage: bash scripts/db.sh start|stop. Clients use the ODBC config here: export ODBCSYSINI=scripts/odbc
set -u
cd "$(dirname "$0")/.."
D="$PWD/.run/mariadb"
PW=scanner
SOCK="$D/mysqld.sock"
# "ping" answers 0 whenever the server runs, even where the login is refused
ping() { mariadb-admin --no-defaults -S "$SOCK" -u root ping >/dev/null 2>&1; }

case "${1:-}" in
start)
  if ping; then exit 0; fi
  if ss -ltnH 'sport = :3306' | grep -q .; then
    echo "db.sh: port 3306 is taken by another server" >&2; exit 1
  fi
  mkdir -p "$D"
  fresh=0
  if [ ! -d "$D/data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$D/data" --user=root \
      --auth-root-authentication-method=normal >"$D/install.log" 2>&1 || { cat "$D/install.log" >&2; exit 1; }
    fresh=1
  fi
  mariadbd --no-defaults --datadir="$D/data" --socket="$SOCK" --pid-file="$D/mysqld.pid" \
    --bind-address=127.0.0.1 --port=3306 --user=root --log-error="$D/mysqld.err" >/dev/null 2>&1 &
  echo $! >"$D/mariadbd.bgpid"
  for _ in $(seq 60); do
    ping && break
    sleep 0.5
  done
  if [ "$fresh" = 1 ]; then
    mariadb --no-defaults -S "$SOCK" -u root <<SQL || exit 1
ALTER USER 'root'@'localhost' IDENTIFIED BY '$PW';
ALTER USER 'root'@'127.0.0.1' IDENTIFIED BY '$PW';
ALTER USER 'root'@'::1' IDENTIFIED BY '$PW';
DELETE FROM mysql.global_priv WHERE User='' OR (User='root' AND Host NOT IN ('localhost','127.0.0.1','::1'));
FLUSH PRIVILEGES;
CREATE DATABASE IF NOT EXISTS course1;
SQL
  fi
  ping || { echo "db.sh: MariaDB did not start, see $D/mysqld.err" >&2; exit 1; }
  ;;
stop)
  [ -f "$D/mariadbd.bgpid" ] || exit 0
  pid=$(cat "$D/mariadbd.bgpid")
  kill "$pid" 2>/dev/null
  for _ in $(seq 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
  rm -f "$D/mariadbd.bgpid"
  ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2
  ;;
esac
