#!/usr/bin/env bash
# Builds the site, starts the stand-ins of stubs/, fastcgi-mono-server4 on src/ and nginx on
# 127.0.0.1:$SITE_PORT (8080 unless set), and stays in the foreground; Ctrl-C or a kill ends all.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
port=${SITE_PORT:-8080}
run="$root/.run"
mkdir -p "$run"
export MONO_IOMAP=all

dotnet build src/SolsaRa.csproj -nologo -v q >"$run/build.log" || { cat "$run/build.log"; exit 1; }

pids=()
stop() { trap - EXIT INT TERM; kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

python3 stubs/backoffice.py src/web.config "$run/backoffice.db" &
pids+=($!)
python3 stubs/gateway.py src/web.config &
pids+=($!)
python3 stubs/sqlserver.py src/web.config "$run/backoffice.db" &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:$((port + 1)) >"$run/fastcgi.log" 2>&1 &
pids+=($!)

cat >"$run/nginx.conf" <<NGINX
pid $run/nginx.pid;
error_log $run/nginx-error.log;
daemon off;
events {}
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/client_body;
    fastcgi_temp_path $run/fastcgi_temp;
    proxy_temp_path $run/proxy_temp;
    uwsgi_temp_path $run/uwsgi_temp;
    scgi_temp_path $run/scgi_temp;
    server {
        listen 127.0.0.1:$port;
        root $root/src;
        location / {
            index PaymentConfirmation.aspx;
            fastcgi_pass 127.0.0.1:$((port + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
NGINX
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)

echo "SolsaRa: http://127.0.0.1:$port/Modules/AccountManagment/PaymentConfirmation.aspx?Amount=100"
wait -n "${pids[@]}"
