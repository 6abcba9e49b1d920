#!/usr/bin/env bash
# Runs a command with the SQL Server stand-in sqlserver.py on 127.0.0.1:$SQL_STANDIN_PORT (default
# 14330), with its SQLite data in $SQL_STANDIN_DATA (default: a new .stubs-run/db each time), then
# stops it.
# Usage: bash stubs/services.sh COMMAND...
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.stubs-run"
export SQL_STANDIN_PORT=${SQL_STANDIN_PORT:-14330}
mkdir -p "$run"
if (exec 3<>"/dev/tcp/127.0.0.1/$SQL_STANDIN_PORT") 2>/dev/null; then
    # Already running for another command (a second start of the updater): use it as it is.
    exec "$@"
fi
if [ -z "${SQL_STANDIN_DATA:-}" ]; then
    export SQL_STANDIN_DATA="$run/db"
    rm -rf "$SQL_STANDIN_DATA"
fi
python3 "$here/sqlserver.py" --port "$SQL_STANDIN_PORT" --data "$SQL_STANDIN_DATA" > "$run/sqlserver.log" 2>&1 &
sql_pid=$!
trap 'kill $sql_pid 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    grep -q "stand-in on" "$run/sqlserver.log" && break
    kill -0 $sql_pid 2>/dev/null || { cat "$run/sqlserver.log"; exit 1; }
    sleep 0.1
done
"$@"
