#!/usr/bin/env bash
# Builds the site and serves it on http://127.0.0.1:5080/ (nginx, fastcgi-mono-server4 on 5081),
# with the SCADA stand-in of stubs/ on 5082, as src/Setup.ini says; runs until stopped.
# The CSV logs are written below run/, the server's working folder.
set -e
cd "$(dirname "$0")"
root=$PWD
dotnet build src -nologo -v q
dotnet build stubs/ScadaStub -nologo -v q -o run/stub
ini() { sed -n "s/^$1=//p" "$root/src/Setup.ini" | tr -d '\r'; }
cd run
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stub/ScadaStub.dll 5082 "$(ini UserName)" "$(ini Password)" &
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:5081 &
cat > nginx.conf <<CONF
daemon off;
pid nginx.pid;
error_log error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:5080;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:5081;
    }
  }
}
CONF
nginx -p "$PWD" -c nginx.conf &
wait
