#!/usr/bin/env bash
# Stand-in host: builds both parts, lays out the hive and the web application (the site) in
# RUN_FOLDER (default ./run) and serves the site with Debian's mono-fastcgi-server4 behind
# nginx-light on 127.0.0.1:PORT (default 8080; FastCGI on PORT+1). Ctrl-C stops both.
# The sample rows of the locations list point at the site's feeds on the default port.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run=${RUN_FOLDER:-$top/run}
port=${PORT:-8080}
mkdir -p "$run" && run=$(cd "$run" && pwd)
dotnet build "$top/BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL" -c Release -nologo -v quiet
"$top/stubs/layout.sh" "$run" "$top/BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL/bin/Release/net48"
mkdir -p "$run/nginx"
cat > "$run/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx/access.log;
    client_body_temp_path $run/nginx/body;
    fastcgi_temp_path $run/nginx/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $run/site;
        index default.aspx;
        location / {
            fastcgi_pass 127.0.0.1:$((port + 1));
            fastcgi_index default.aspx;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
export MONO_IOMAP=all MONO_MANAGED_WATCHER=disabled MONO_TRACE_LISTENER=Console.Error SP_HIVE_ROOT="$run/hive" SP_WEB_APPLICATION_PATH="$run/site"
fastcgi-mono-server4 /applications=/:"$run/site" /socket=tcp:127.0.0.1:$((port + 1)) > "$run/fastcgi.log" 2>&1 &
server=$!
nginx -e "$run/nginx/error.log" -c "$run/nginx/nginx.conf" &
proxy=$!
trap 'kill $server $proxy 2>/dev/null' EXIT INT TERM
echo "Weather Station: http://127.0.0.1:$port/ (Site collection features: http://127.0.0.1:$port/_layouts/ManageFeatures.aspx)"
wait
