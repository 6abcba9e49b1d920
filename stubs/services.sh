#!/usr/bin/env bash
# Runs a command with the stand-ins of this folder, then stops them:
#   - the Kerberos realm of krb5.sh (KDC on 127.0.0.1), for SQL Server's integrated logins;
#   - the SQL Server stand-in sqlserver.py on 127.0.0.1:$SQL_STANDIN_PORT (default 14330), with its
#     SQLite data in $SQL_STANDIN_DATA (default: a new .stubs-run/db each time).
# Usage: bash stubs/services.sh COMMAND...
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.stubs-run"
export SQL_STANDIN_PORT=${SQL_STANDIN_PORT:-14330}
kdc_port=${KDC_PORT:-17088}
mkdir -p "$run"
if (exec 3<>"/dev/tcp/127.0.0.1/$SQL_STANDIN_PORT") 2>/dev/null; then
    # Already running for another command (a second start of the updater): use them as they are.
    export KRB5_CONFIG="$run/krb5/krb5.conf" KRB5_KDC_PROFILE="$run/krb5/kdc.conf" KRB5CCNAME="FILE:$run/krb5/ccache"
    exec "$@"
fi
if [ -z "${SQL_STANDIN_DATA:-}" ]; then
    export SQL_STANDIN_DATA="$run/db"
    rm -rf "$SQL_STANDIN_DATA"
fi
. "$here/krb5.sh" "$run/krb5" "$kdc_port" "$SQL_STANDIN_PORT"
python3 "$here/sqlserver.py" --port "$SQL_STANDIN_PORT" --data "$SQL_STANDIN_DATA" > "$run/sqlserver.log" 2>&1 &
sql_pid=$!
trap 'kill $sql_pid $KDC_PID 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    grep -q "stand-in on" "$run/sqlserver.log" && break
    kill -0 $sql_pid 2>/dev/null || { cat "$run/sqlserver.log"; exit 1; }
    sleep 0.1
done
"$@"
