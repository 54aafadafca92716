#!/bin/bash
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
[ -f src/App_Data/AutoVille.db ] || sqlite3 src/App_Data/AutoVille.db < src/App_Data/schema.sql
pids=()
trap 'kill ${pids[@]} 2>/dev/null' EXIT
/usr/bin/python3 stubs/smtp/server.py & pids+=($!)
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 & pids+=($!)
nginx -p $PWD/ -c nginx.conf & pids+=($!)
if [ "$1" = test ]; then
  for i in $(seq 60); do curl -sf -o /dev/null -m 120 http://127.0.0.1:8080/ && break; sleep 2; done
  dotnet test tests
else
  wait
fi
