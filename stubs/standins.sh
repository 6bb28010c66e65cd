#!/usr/bin/env bash
# Local stand-ins for the cloud services that this code talks to, on 127.0.0.1:
#   Amazon S3          moto_server (Python moto) on port 5000, with stubs/flask_cors on PYTHONPATH
#   Azure Blob storage azurite-blob (npm azurite) on port 10000, account devstoreaccount1
# (Box needs no server: stubs/Box.V2 keeps its account in a local folder.)
#
#   stubs/standins.sh start          starts both, waits until they answer, and writes local.config
#                                    next to the built TalreTix.exe and MiveLor.exe, pointing their
#                                    S3 and Azure settings (and the Box client) at this machine
#   stubs/standins.sh stop           stops what start started, by the process IDs it kept, and
#                                    removes the local.config files it wrote
#   stubs/standins.sh run COMMAND..  start, run COMMAND, stop; exits with COMMAND's status
set -u
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
state=${STANDINS_DIR:-/tmp/mivelor-standins}

wait_port() {
    for _ in $(seq 150); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "standins: nothing answers on port $1 (see $state)" >&2
    return 1
}

start() {
    mkdir -p "$state/azurite"
    PYTHONPATH="$here${PYTHONPATH:+:$PYTHONPATH}" moto_server -H 127.0.0.1 -p 5000 > "$state/moto.log" 2>&1 &
    echo $! > "$state/moto.pid"
    azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --skipApiVersionCheck --loose \
        -l "$state/azurite" > "$state/azurite.log" 2>&1 &
    echo $! > "$state/azurite.pid"
    wait_port 5000 && wait_port 10000 || return 1
    : > "$state/configs"
    for dir in "$root"/TalreTix/bin/*/net48 "$root"/MiveLor/bin/*/net48; do
        [ -d "$dir" ] || continue
        cat > "$dir/local.config" <<'XML'
<appSettings>
  <add key="AWSServiceURL" value="http://127.0.0.1:5000" />
  <add key="AzureBlobEndpoint" value="http://127.0.0.1:10000/{0}" />
  <add key="BoxClientID" value="local-client" />
  <add key="BoxClientSecret" value="local-secret" />
</appSettings>
XML
        echo "$dir/local.config" >> "$state/configs"
    done
}

stop() {
    for name in moto azurite; do
        [ -f "$state/$name.pid" ] || continue
        pid=$(cat "$state/$name.pid")
        kill "$pid" 2>/dev/null
        for _ in $(seq 25); do
            kill -0 "$pid" 2>/dev/null || break
            sleep 0.2
        done
        kill -9 "$pid" 2>/dev/null
        rm -f "$state/$name.pid"
    done
    [ -f "$state/configs" ] && xargs -r rm -f < "$state/configs"
    rm -f "$state/configs"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    run)
        shift
        start || { stop; exit 1; }
        "$@"
        status=$?
        stop
        exit $status
        ;;
    *) echo "usage: $0 start | stop | run COMMAND..." >&2; exit 2 ;;
esac
