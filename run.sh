#!/usr/bin/env bash
# Starts ImageVault on this machine: the SQL Server stand-in (stubs/SqlServer) with the ImageVault database, then
# the site (web/) in fastcgi-mono-server4 behind nginx on 127.0.0.1.
#   ./run.sh         start and stay in the foreground (Ctrl-C stops)
#   ./run.sh start   start in the background and return once the site answers
#   ./run.sh stop    stop what "start" started
# Ports: IV_HTTP_PORT (8080), IV_FASTCGI_PORT (9000), IV_SQL_PORT (14330); the data lives in $IV_STATE_DIR; the site
# root is web/ (or $IV_SITE_DIR).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
HTTP_PORT=${IV_HTTP_PORT:-8080}
FASTCGI_PORT=${IV_FASTCGI_PORT:-9000}
SQL_PORT=${IV_SQL_PORT:-14330}
STATE=${IV_STATE_DIR:-/tmp/imagevault-run}
SITE=${IV_SITE_DIR:-$ROOT/web}
CONNECTION="Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=ImageVault;User ID=sa;Password=imagevault"

stop() {
	for p in "$STATE"/*.pid; do
		[ -f "$p" ] && { kill "$(cat "$p")" 2>/dev/null || true; rm -f "$p"; }
	done
	return 0
}
[ "${1:-}" = stop ] && { stop; exit 0; }
stop
# A kill or Ctrl-C while it starts (and, in the foreground, while it runs) stops what was started.
trap 'stop; exit 0' INT TERM
mkdir -p "$STATE/nginx"
[ -f web/bin/ImageStoreNET.dll ] || dotnet build ImageVault.sln >/dev/null
[ -f stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll ] || dotnet build stubs/SqlServer/SqlServer.csproj >/dev/null

# The SQL Server stand-in; a new database is made from the install scripts with the product's own SqlUtil.
new_db=0; [ -f "$STATE/imagevault.db" ] || new_db=1
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$SQL_PORT" "$STATE/imagevault.db" > "$STATE/sql.log" 2>&1 &
echo $! > "$STATE/sql.pid"
for i in $(seq 1 50); do (echo > /dev/tcp/127.0.0.1/"$SQL_PORT") 2>/dev/null && break; sleep 0.2; done
if [ $new_db = 1 ]; then
	for dir in web/App_Data/ImageVault stubs/EPiServer/Database web/App_Data/ImageVault.EPiServer; do
		csharp -r:"$ROOT/web/bin/Se.AlteTec.dll" -r:System.Data -e "if (!Se.AlteTec.Data.SqlUtil.RunInstallationScript(new System.Data.SqlClient.SqlConnection(\"$CONNECTION\"), new System.IO.DirectoryInfo(\"$ROOT/$dir\"))) Environment.Exit(1);" \
			|| { echo "run.sh: installing $dir failed" >&2; stop; exit 1; }
	done
fi
# The site's connection strings point at the stand-in.
cat > "$SITE/App_Data/ConnectionStrings.config" <<CONF
<connectionStrings>
	<add name="ImageVault" connectionString="$CONNECTION" providerName="System.Data.SqlClient" />
	<add name="EPiServerDB" connectionString="$CONNECTION" providerName="System.Data.SqlClient" />
</connectionStrings>
CONF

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
		root $SITE;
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

MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
	> "$STATE/fastcgi.log" 2>&1 &
echo $! > "$STATE/fastcgi.pid"
nginx -c "$STATE/nginx.conf" -p "$STATE/nginx" > "$STATE/nginx.log" 2>&1 &
echo $! > "$STATE/nginx-main.pid"

for i in $(seq 1 120); do
	code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$HTTP_PORT/" || true)
	[ "$code" != 000 ] && [ "$code" != 502 ] && break
	sleep 1
done
echo "ImageVault: http://127.0.0.1:$HTTP_PORT/Templates/AlbumExample.aspx (logs in $STATE)"
if [ "${1:-}" = start ]; then
	trap - INT TERM
else
	wait
fi
