#!/usr/bin/env bash
# Starts the web applications: nginx in front of fastcgi-mono-server4, bound to 127.0.0.1:$PLM_PORT (default 8780).
# Every web/<App>/ folder that has a bin/ (built by its <App>.csproj) is served as /<App>.
#   web/start.sh          start (in the background) and wait until the applications answer
#   web/start.sh stop     stop both servers
set -u
web=$(cd "$(dirname "$0")" && pwd)
port=${PLM_PORT:-8780}
fcgi_port=$((port + 1))
run=${PLM_RUN_DIR:-/tmp/plm-web-$port}

stop() {
	[ -f "$run/nginx.pid" ] && nginx -p "$run" -c "$run/nginx.conf" -s stop 2>/dev/null
	[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
	rm -f "$run/fastcgi.pid"
	sleep 1
}

if [ "${1:-}" = "stop" ]; then
	stop
	exit 0
fi
stop
mkdir -p "$run/logs" "$run/tmp"

apps=""
for dir in "$web"/*/; do
	app=$(basename "$dir")
	[ -d "$dir/bin" ] && apps="$apps,/$app:${dir%/}"
done
apps=${apps#,}
[ -n "$apps" ] || { echo "no application is built: run dotnet build first" >&2; exit 1; }

cat > "$run/nginx.conf" <<EOF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/logs/error.log;
events { worker_connections 256; }
http {
	include /etc/nginx/mime.types;
	access_log $run/logs/access.log;
	client_body_temp_path $run/tmp/body;
	fastcgi_temp_path $run/tmp/fastcgi;
	proxy_temp_path $run/tmp/proxy;
	client_max_body_size 200m;
	server {
		listen 127.0.0.1:$port;
		root $web;
		location / {
			index Default.aspx default.aspx index.html;
			fastcgi_index Default.aspx;
			fastcgi_pass 127.0.0.1:$fcgi_port;
			fastcgi_read_timeout 300s;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
EOF

export MONO_IOMAP=all
# The applications' configs point at this machine's /Server through it.
export PLM_BASE_URL=${PLM_BASE_URL:-http://127.0.0.1:$port}
nohup fastcgi-mono-server4 --applications="$apps" --socket="tcp:127.0.0.1:$fcgi_port" \
	--logfile="$run/logs/fastcgi.log" --loglevels=Standard >"$run/logs/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -p "$run" -c "$run/nginx.conf" || exit 1

for _ in $(seq 1 60); do
	code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/" 2>/dev/null)
	[ "$code" != "000" ] && [ "$code" != "502" ] && break
	sleep 1
done
echo "web applications on http://127.0.0.1:$port: ${apps//:$web\//=}"
