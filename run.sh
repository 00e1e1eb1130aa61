#!/usr/bin/env bash
# ./run.sh test : installs Mono where it is missing, builds every assembly and runs the tests.
# ./run.sh start: builds, lays the solution out as SharePoint deploys it into build/site beside the
#                 stand-in site (stubs/site), and serves it through mono-fastcgi-server4 behind nginx
#                 on $ADDRESS (default 127.0.0.1:8080) until stopped.
set -euo pipefail
cd "$(dirname "$0")"

need() {
    dpkg -s "$@" > /dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "$@" > /dev/null; }
}

case "${1:-}" in
test)
    need mono-complete
    dotnet test tests
    ;;
start)
    need mono-complete mono-fastcgi-server4 nginx
    address=${ADDRESS:-127.0.0.1:8080}
    fastcgi=${FASTCGI_ADDRESS:-127.0.0.1:9000}
    build=$PWD/build
    site=$build/site
    rm -rf "$site"
    mkdir -p "$site/bin" "$build/tmp"
    dotnet build 002_PeopleEditorMenu/src/PeopleEditorMenu.csproj -c Release -o "$build/out"
    cp stubs/site/* "$site/"
    cp "$build"/out/*.dll "$site/bin/"
    for layouts in 002_PeopleEditorMenu/src/*/Layouts/*; do
        mkdir -p "$site/_layouts/${layouts##*/}"
        cp "$layouts"/*.aspx "$site/_layouts/${layouts##*/}/"
    done
    for part in 001_PeopleEditor/src/PeopleEditor 003_PeopleFinderTest/src/PeopleFinderTest; do
        mkdir -p "$site/FEATURES/${part##*/}_Feature1"
        cp "${part%/*}/Features/Feature1/Feature.xml" "$site/FEATURES/${part##*/}_Feature1/"
    done
    cat > "$build/nginx.conf" <<CONF
daemon off;
pid $build/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $build/tmp;
    fastcgi_temp_path $build/tmp;
    server {
        listen $address;
        root $site;
        location = / { return 302 /features.aspx; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass $fastcgi;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:"${fastcgi%:*}":"${fastcgi##*:}" &
    trap 'kill $! 2> /dev/null' EXIT
    echo "Serving http://$address/"
    nginx -c "$build/nginx.conf"
    ;;
*)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
