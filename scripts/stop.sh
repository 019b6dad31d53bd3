#!/usr/bin/env bash
# Stops what scripts/start.sh started (PostgreSQL keeps running).
run=${CBAPI_RUN:-/tmp/cbapi}
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
for p in fastcgi services; do
  [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null
  rm -f "$run/$p.pid"
done
true
