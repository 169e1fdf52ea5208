#!/bin/bash
# Installs what a new machine (with only the dotnet SDK) lacks: Mono and the servers the suite runs on.
set -e
PACKAGES="mono-complete libsqlite3-0 make gcc libc6-dev nginx-light mono-fastcgi-server4 slapd ldap-utils openssl ca-certificates-mono"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
# the suite runs its own slapd (stubs/Directory); Debian's instance would hold :389
if [ -x /etc/init.d/slapd ]; then
    /etc/init.d/slapd stop >/dev/null 2>&1 || true
    update-rc.d slapd disable >/dev/null 2>&1 || true
fi
