#!/usr/bin/env bash
# Starts ImageVault on this machine: the site (web/) in fastcgi-mono-server4 behind nginx on 127.0.0.1.
#   ./run.sh         start and stay in the foreground (Ctrl-C stops)
#   ./run.sh start   start in the background and return once the site answers
#   ./run.sh stop    stop what "start" started
# Ports: IV_HTTP_PORT (8080), IV_FASTCGI_PORT (9000).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
HTTP_PORT=${IV_HTTP_PORT:-8080}
FASTCGI_PORT=${IV_FASTCGI_PORT:-9000}
STATE=${IV_STATE_DIR:-/tmp/imagevault-run}

stop() {
	for p in "$STATE"/*.pid; do
		[ -f "$p" ] && { kill "$(cat "$p")" 2>/dev/null || true; rm -f "$p"; }
	done
	return 0
}
[ "${1:-}" = stop ] && { stop; exit 0; }
stop
mkdir -p "$STATE/nginx"
[ -f web/bin/ImageStoreNET.dll ] || dotnet build ImageVault.sln >/dev/null

cat > "$STATE/nginx.conf" <<CONF
daemon off;
pid $STATE/nginx/nginx.pid;
error_log $STATE/nginx/error.log;
events { worker_connections 64; }
http {
	include /etc/nginx/mime.types;
	access_log $STATE/nginx/access.log;
	client_body_temp_path $STATE/nginx; fastcgi_temp_path $STATE/nginx;
	proxy_temp_path $STATE/nginx; uwsgi_temp_path $STATE/nginx; scgi_temp_path $STATE/nginx;
	client_max_body_size 100m;
	server {
		listen 127.0.0.1:$HTTP_PORT;
		root $ROOT/web;
		index Default.aspx;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
		}
	}
}
CONF

MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$ROOT/web" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
	> "$STATE/fastcgi.log" 2>&1 &
echo $! > "$STATE/fastcgi.pid"
nginx -c "$STATE/nginx.conf" -p "$STATE/nginx" > "$STATE/nginx.log" 2>&1 &
echo $! > "$STATE/nginx-main.pid"

for i in $(seq 1 120); do
	code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$HTTP_PORT/" || true)
	[ "$code" != 000 ] && [ "$code" != 502 ] && break
	sleep 1
done
echo "ImageVault: http://127.0.0.1:$HTTP_PORT/ (logs in $STATE)"
if [ "${1:-}" != start ]; then
	trap 'stop; exit 0' INT TERM
	wait
fi
