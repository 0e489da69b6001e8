#!/usr/bin/env bash
# Starts the program on this machine: the SQL Server stand-in (stubs/SqlServer), the CoSystem
# database from db/ when it is missing, fastcgi-mono-server4 on the site folder (001_binsource)
# and nginx on 127.0.0.1:$PIP_PORT. `./start.sh stop` stops them.
set -euo pipefail
cd "$(dirname "$0")"
TOP=$PWD
RUN=${PIP_RUN_DIR:-$TOP/.run}
PORT=${PIP_PORT:-8087}
FCGI_PORT=$((PORT + 1000))
SQL_SERVER=$(sed -n 's/.*key="DatabaseServer" value="\([^"]*\)".*/\1/p' 001_binsource/web.config)
SQL_PORT=${SQL_SERVER##*,}
SQL_PASSWORD=${PIP_SQL_PASSWORD:-PipStandIn1}
STANDIN="dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll"

stop() {
  for p in nginx fcgi sqlserver; do
    [ -f "$RUN/$p.pid" ] && kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
    rm -f "$RUN/$p.pid"
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$RUN/data" "$RUN/nginx"

dotnet build -c Release -v q -nologo stubs/SqlServer >/dev/null
dotnet build -c Release -v q -nologo 001_binsource >/dev/null

if [ ! -f "$RUN/data/cosystem.db" ]; then
  $STANDIN --data "$RUN/data" --database master --run-script <(printf 'CREATE DATABASE CoSystem\n')
  $STANDIN --data "$RUN/data" --database CoSystem --run-script db/CoSystem.sql
fi

wait_port() { for _ in $(seq 1 120); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

$STANDIN --port "$SQL_PORT" --data "$RUN/data" --user sa --password "$SQL_PASSWORD" >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
wait_port "$SQL_PORT"

fastcgi-mono-server4 --applications=/:"$TOP/001_binsource" --socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/fcgi.log" 2>&1 &
echo $! >"$RUN/fcgi.pid"
wait_port "$FCGI_PORT"

cat >"$RUN/nginx/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$PORT;
    location / {
      root $TOP/001_binsource;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      fastcgi_read_timeout 300;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$RUN/nginx/nginx.conf" >"$RUN/nginx.log" 2>&1 &
echo $! >"$RUN/nginx.pid"
wait_port "$PORT"
echo "PIP Public API: http://127.0.0.1:$PORT/ (PublicAPIService.asmx, DQM.asmx, DGISupport.asmx, Probe.asmx, PipSoapProbe.asmx)"
