#!/bin/bash
# Starts (or with "stop", stops) the suite on this machine: the SQL Server stand-in, the directory,
# the simulated devices and the hosting service (017 on :2505, card readers on UDP 6320).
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

if [ "$1" = "stop" ]; then
    stop_pid $RUN/hosting.lock
    stop_pid $RUN/devices.pid
    stubs/Directory/slapd.sh stop $RUN/directory
    stop_pid $RUN/sqlserver.pid
    exit 0
fi

mono stubs/SqlServer/bin/Debug/SqlServer.exe --port 1433 --db $RUN/printrelease.db \
    --schema 021_SupportFunctions/Database/PrintRelease.sql 2>$RUN/sqlserver.log &
echo $! > $RUN/sqlserver.pid
wait_port 1433
stubs/Directory/slapd.sh start $RUN/directory
mono stubs/Devices/bin/Debug/Devices.exe --folder $RUN/devices ${DEVICES:-127.0.0.11 127.0.0.12} > $RUN/devices.log 2>&1 &
echo $! > $RUN/devices.pid
mono-service -l:$RUN/hosting.lock -d:$ROOT/015_PrintReleaseHostingService/bin/Debug PrintReleaseHostingService.exe
wait_port 2505
echo "started: SQL Server stand-in :1433, directory :389, devices ${DEVICES:-127.0.0.11 127.0.0.12}, web service :2505"
