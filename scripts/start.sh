#!/bin/bash
# Starts (or with "stop", stops) the suite on this machine: the SQL Server stand-in, the directory,
# the simulated devices, the hosting service (the web service on :2505, card readers on UDP 6320) and the
# admin console (:2500) and the device apps (Obrefen :2506, ValdaRex :2536, RenreRia :2516, DradeVio :2526).
# Run scripts/build.sh first. State and logs go to run/.
cd "$(dirname "$0")/.."
ROOT=$PWD
RUN=$ROOT/run
mkdir -p $RUN
export MONO_IOMAP=all

stop_pid() {
    [ -f "$1" ] && kill $(cat "$1") 2>/dev/null
    rm -f "$1"
}

wait_port() {
    for i in $(seq 100); do
        (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing answers on port $1" >&2
}

# web_app PORT WEBROOT NGINXCONF: Mono's ASP.NET (fastcgi-mono-server4) behind nginx on PORT
web_app() {
    rm -f /tmp/printrelease-web-$1.sock
    HOME=${APP_HOME:-$HOME} fastcgi-mono-server4 /applications=${4:-/}:$ROOT/$2/ /socket=unix:/tmp/printrelease-web-$1.sock > $RUN/fastcgi-$1.log 2>&1 &
    echo $! > $RUN/fastcgi-$1.pid
    nginx -p $ROOT/ -e run/nginx-$1.log -c $3
}

stop_web_app() {
    nginx -p $ROOT/ -c $2 -s stop 2>/dev/null
    stop_pid $RUN/fastcgi-$1.pid
}

if [ "$1" = "stop" ]; then
    stop_web_app 2526 PrintReleaseDradeVio/deploy/nginx.conf
    stop_web_app 2516 RenreRia/deploy/nginx.conf
    stop_web_app 2536 ValdaRex/deploy/nginx.conf
    stop_web_app 2506 PrintReleaseObrefen/deploy/nginx.conf
    stop_web_app 2500 PrintReleaseServer/deploy/nginx.conf
    stop_pid $RUN/hosting.lock
    stop_pid $RUN/devices.pid
    stubs/Directory/slapd.sh stop $RUN/directory
    stop_pid $RUN/sqlserver.pid
    exit 0
fi

mono stubs/SqlServer/bin/Debug/SqlServer.exe --port 1433 --db $RUN/printrelease.db \
    --schema SupportFunctions/Database/PrintRelease.sql 2>$RUN/sqlserver.log &
echo $! > $RUN/sqlserver.pid
wait_port 1433
stubs/Directory/slapd.sh start $RUN/directory
mono stubs/Devices/bin/Debug/Devices.exe --folder $RUN/devices ${DEVICES:-127.0.0.11 127.0.0.12} > $RUN/devices.log 2>&1 &
echo $! > $RUN/devices.pid
mono-service -l:$RUN/hosting.lock -d:$ROOT/PrintReleaseHostingService/bin/Debug PrintReleaseHostingService.exe
wait_port 2505
# the console's input-queue list (PrinterSettings.InstalledPrinters) comes from the spooler stand-in's libcups
LD_LIBRARY_PATH=$ROOT/stubs/Spooler/bin/cups web_app 2500 PrintReleaseServer PrintReleaseServer/deploy/nginx.conf
# the Obrefen app (:2506, its authentication server on :2507) trusts the devices' HTTPS certificates
sleep 2
mkdir -p $RUN/obrefen-home
cat $RUN/devices/*/smart_auth.pem > $RUN/obrefen-devices.pem 2>/dev/null
HOME=$RUN/obrefen-home cert-sync --quiet --user $RUN/obrefen-devices.pem
APP_HOME=$RUN/obrefen-home web_app 2506 PrintReleaseObrefen/WebSite PrintReleaseObrefen/deploy/nginx.conf
web_app 2536 ValdaRex/WebSite ValdaRex/deploy/nginx.conf
web_app 2516 RenreRia RenreRia/deploy/nginx.conf /HPService
web_app 2526 PrintReleaseDradeVio PrintReleaseDradeVio/deploy/nginx.conf
echo "started: SQL Server stand-in :1433, directory :389, devices ${DEVICES:-127.0.0.11 127.0.0.12}, web service :2505, admin console :2500, Obrefen app :2506, ValdaRex app :2536, RenreRia app :2516/HPService, DradeVio app :2526"
