#!/bin/bash
# Installs what a new machine (with only the dotnet SDK) lacks: Mono and the servers the suite runs on.
set -e
PACKAGES="mono-complete libsqlite3-0 make gcc libc6-dev nginx-light mono-fastcgi-server4"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
