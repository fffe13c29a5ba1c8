#!/bin/bash
# Builds and starts Back end on loopback: PostgreSQL (schema and seed from db/), fastcgi-mono-server4 on
# 127.0.0.1:9000, nginx on http://127.0.0.1:8080/ and the GA voucher-interface stand-in on 127.0.0.1:8089.
# `bash start.sh stop` stops all but PostgreSQL.
set -e
cd "$(dirname "$0")"
TOP=$(pwd); RUN=${RUN:-/tmp/panschema-run}; HTTPPORT=${HTTPPORT:-8080}; FCGIPORT=${FCGIPORT:-9000}
mkdir -p $RUN
[ -f $RUN/nginx.pid ] && nginx -c $RUN/nginx.conf -s quit 2>/dev/null || true
for p in fastcgi ga; do [ -f $RUN/$p.pid ] && kill $(cat $RUN/$p.pid) 2>/dev/null || true; done
rm -f $RUN/nginx.pid $RUN/fastcgi.pid $RUN/ga.pid
[ "$1" = stop ] && exit 0
bash db/load.sh
dotnet build -v q -nologo PanSchema.Extensions/PanSchema.Extensions.csproj
sed "s|RUN|$RUN|g; s|WEBROOT|$TOP/Web|; s|HTTPPORT|$HTTPPORT|; s|FCGIPORT|$FCGIPORT|" deploy/nginx.conf > $RUN/nginx.conf
MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$RUN/eventlog nohup fastcgi-mono-server4 --applications=/:$TOP/Web --socket=tcp:127.0.0.1:$FCGIPORT \
  --logfile=$RUN/fastcgi.log --loglevels=Standard > $RUN/fastcgi.out 2>&1 &
echo $! > $RUN/fastcgi.pid
nginx -c $RUN/nginx.conf
nohup python3 stubs/GA/ga_standin.py > $RUN/ga.out 2>&1 &
echo $! > $RUN/ga.pid
echo "Back end answers on http://127.0.0.1:$HTTPPORT/ (logs in $RUN)"
