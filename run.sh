#!/usr/bin/env bash
# Builds and serves the web service on http://127.0.0.1:8080/QueueInterface.asmx until stopped.
set -euo pipefail
cd "$(dirname "$0")"
./setup.sh
export LANG=zh_CN.GBK
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
trap 'kill $!' EXIT
nginx -p "$PWD" -c nginx.conf -e stderr -g 'daemon off;'
