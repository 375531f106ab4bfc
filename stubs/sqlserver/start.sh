#!/usr/bin/env bash
# Stand-in for SQL Server: starts PostgreSQL (Debian's package) on 127.0.0.1:${LORDALIA_DB_PORT:-5433} with an empty
# database "lordalia" (made anew with --fresh). The program reaches it through the TSqlStandIn provider.
set -euo pipefail
PORT=${LORDALIA_DB_PORT:-5433}
DATA=${LORDALIA_DB_DIR:-/tmp/lordalia-pgdata}
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
RUN=(); [ "$(id -u)" = 0 ] && RUN=(runuser -u postgres --)
if [ "${1:-}" = "--fresh" ] && [ -d "$DATA" ]; then
  "${RUN[@]}" "$BIN/pg_ctl" -D "$DATA" -m fast stop >/dev/null 2>&1 || true
  rm -rf "$DATA"
fi
if [ ! -f "$DATA/PG_VERSION" ]; then
  mkdir -p "$DATA"; [ "$(id -u)" = 0 ] && chown postgres "$DATA"
  "${RUN[@]}" "$BIN/initdb" -D "$DATA" -U postgres --auth=trust >/dev/null
fi
if ! "${RUN[@]}" "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1; then
  "${RUN[@]}" "$BIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w \
    -o "-p $PORT -c listen_addresses=127.0.0.1 -k /tmp -c fsync=off" start >/dev/null
fi
"$BIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname='lordalia'" | grep -q 1 \
  || "$BIN/createdb" -h 127.0.0.1 -p "$PORT" -U postgres lordalia
echo "SQL Server stand-in: PostgreSQL on 127.0.0.1:$PORT, database lordalia"
