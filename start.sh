#!/bin/bash
# Builds and starts Back end on loopback: PostgreSQL (schema and seed from db/), fastcgi-mono-server4 on
# 127.0.0.1:9000 and nginx on http://127.0.0.1:8080/ . `bash start.sh stop` stops fastcgi and nginx.
set -e
cd "$(dirname "$0")"
TOP=$(pwd); RUN=${RUN:-/tmp/panschema-run}; HTTPPORT=${HTTPPORT:-8080}; FCGIPORT=${FCGIPORT:-9000}
mkdir -p $RUN
[ -f $RUN/nginx.pid ] && nginx -c $RUN/nginx.conf -s quit 2>/dev/null || true
[ -f $RUN/fastcgi.pid ] && kill $(cat $RUN/fastcgi.pid) 2>/dev/null || true
rm -f $RUN/nginx.pid $RUN/fastcgi.pid
[ "$1" = stop ] && exit 0
bash db/load.sh
dotnet build -v q -nologo 008_VelnoNorExtensions/PanSchema.Extensions.csproj
sed "s|RUN|$RUN|g; s|WEBROOT|$TOP/Web|; s|HTTPPORT|$HTTPPORT|; s|FCGIPORT|$FCGIPORT|" deploy/nginx.conf > $RUN/nginx.conf
MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$RUN/eventlog nohup fastcgi-mono-server4 --applications=/:$TOP/Web --socket=tcp:127.0.0.1:$FCGIPORT \
  --logfile=$RUN/fastcgi.log --loglevels=Standard > $RUN/fastcgi.out 2>&1 &
echo $! > $RUN/fastcgi.pid
nginx -c $RUN/nginx.conf
echo "Back end answers on http://127.0.0.1:$HTTPPORT/ (logs in $RUN)"
