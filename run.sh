#!/usr/bin/env bash
# Builds the plug-in and the host stand-in, lays the site out in out/, starts the SQL Server stand-in,
# the FastCGI server and nginx, and serves http://127.0.0.1:8080/ until stopped.
# ./run.sh test: the same, then runs the tests against that site and stops.
set -e
cd "$(dirname "$0")"
dotnet build src/webstickies && dotnet build src/installer
rm -rf out && mkdir -p out/bin out/usercontrols out/App_Data
cp -r stubs/umbraco/site/. out/
cp src/*/bin/Debug/net48/*.dll out/bin/
cp src/installer/*.ascx out/usercontrols/
cp src/webstickies/*.aspx out/
site=$PWD/out
cat > out/nginx.conf <<CONF
daemon off; pid $site/nginx.pid; error_log $site/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 stubs/sqlserver.py 1433 out/App_Data/umbraco.db &
fastcgi-mono-server4 --applications=/:$site --socket=tcp:127.0.0.1:9000 &
nginx -c $site/nginx.conf &
until curl -sf -o /dev/null "http://127.0.0.1:8080/umbraco/login.aspx?user=0"; do sleep 1; done
if [ "$1" = test ]; then dotnet test tests; else wait; fi
