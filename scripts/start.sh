#!/usr/bin/env bash
# Installs what is missing, starts PostgreSQL with the database loaded from db/, builds the
# solution, starts the stand-in services, fastcgi-mono-server4 and nginx (HTTPS) on 127.0.0.1,
# and prints the base URL. scripts/stop.sh stops what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${CBAPI_RUN:-/tmp/cbapi}
port=${CBAPI_PORT:-8443}          # HTTPS (nginx)
fastcgi=${CBAPI_FASTCGI:-9000}    # fastcgi-mono-server4
db=${CBAPI_DB:-customerbooking}   # the database; src/Web.config names the same
http=${CBAPI_HTTP:-8090}          # the stand-in services (HTTP and SMTP); src/Web.config and the
smtp=${CBAPI_SMTP:-2525}          # parameters rows in db/ point at them
mkdir -p "$run"

need=()
for pair in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx psql:postgresql openssl:openssl; do
  command -v "${pair%%:*}" >/dev/null || need+=("${pair#*:}")
done
[ -d /usr/lib/postgresql ] || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# Database: created anew from db/ at every start, then the sample rows.
pg=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$pg" main start 2>/dev/null || pg_ctlcluster "$pg" main status >/dev/null
until su postgres -c "pg_isready -q"; do sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
DROP DATABASE IF EXISTS $db WITH (FORCE);
DO \$\$ BEGIN CREATE ROLE customerbooking LOGIN PASSWORD 'customerbooking'; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$;
CREATE DATABASE $db OWNER customerbooking;
SQL
for f in "$root"/db/[0-9]*.sql "$root"/db/sample.sql; do
  PGPASSWORD=customerbooking psql -q -h 127.0.0.1 -U customerbooking -d "$db" -v ON_ERROR_STOP=1 -f "$f" >/dev/null
done

dotnet build "$root/CustomerBookingAPI.sln" -nologo -v q >"$run/build.log" || { cat "$run/build.log"; exit 1; }
"$root/scripts/stop.sh" >/dev/null 2>&1 || true
mkdir -p "$root/src/App_Data"

if [ -f "$root/stubs/Services/bin/Services.exe" ]; then
  (cd "$root/stubs/Services" && exec nohup mono bin/Services.exe "$http" "$smtp" "$run/mail" >"$run/services.log" 2>&1 & echo $! >"$run/services.pid")
fi

export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$fastcgi /printlog=False \
  >"$run/fastcgi.log" 2>&1 & echo $! >"$run/fastcgi.pid"

[ -f "$run/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=127.0.0.1" \
  -keyout "$run/key.pem" -out "$run/cert.pem" 2>/dev/null
cat >"$run/nginx.conf" <<NGINX
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run;
  server {
    listen 127.0.0.1:$port ssl;
    ssl_certificate $run/cert.pem;
    ssl_certificate_key $run/key.pem;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fastcgi;
    }
  }
}
NGINX
nginx -c "$run/nginx.conf"

# The first request starts the application; wait until it answers.
for i in $(seq 1 60); do
  curl -ksf -o /dev/null "https://127.0.0.1:$port/api/About" && break
  sleep 2
done
echo "Back end is up at https://127.0.0.1:$port/"
