#!/bin/bash
# Builds the sample site and serves it at http://127.0.0.1:8080/ with nginx in front of Mono's FastCGI
# server, until this script is stopped (Ctrl-C or SIGTERM), which stops both servers.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
mkdir -p src/App_Data

fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
nginx -p "$PWD/" -c nginx.conf -e stderr &
web=$!
echo "serving http://127.0.0.1:8080/ (FastCGI server $fastcgi, nginx $web)"

trap 'kill $fastcgi $web 2>/dev/null; wait' EXIT
trap exit INT TERM
# Either server ending ends the site.
wait -n
