#!/bin/sh
# Stand-in for the Active Directory domain controller: OpenLDAP's slapd (Debian packages slapd,
# ldap-utils) with its own config and database under RUNDIR, seeded from seed.ldif on first start.
# Usage: slapd.sh start|stop RUNDIR [PORT]   (listens on ldap://127.0.0.1:PORT/, default 389)
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${2:?usage: slapd.sh start|stop RUNDIR [PORT]}
port=${3:-389}
mkdir -p "$run"
run=$(cd "$run" && pwd)
case "$1" in
start)
	if [ ! -f "$run/slapd.conf" ]; then
		mkdir -p "$run/db"
		cat > "$run/slapd.conf" <<CONF
include $here/directory.schema
pidfile $run/slapd.pid
argsfile $run/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $here/rootdse.ldif
access to attrs=userPassword by anonymous auth by * none
access to * by * read
database mdb
suffix "dc=printrelease,dc=local"
rootdn "cn=admin,dc=printrelease,dc=local"
directory $run/db
maxsize 16777216
CONF
		slapadd -q -f "$run/slapd.conf" -l "$here/seed.ldif"
	fi
	slapd -f "$run/slapd.conf" -h "ldap://127.0.0.1:$port/"
	i=0
	until ldapsearch -x -LLL -H "ldap://127.0.0.1:$port/" -b "" -s base dn >/dev/null 2>&1; do
		i=$((i + 1)); [ $i -lt 50 ] || { echo "slapd did not start" >&2; exit 1; }
		sleep 0.1
	done
	;;
stop)
	if [ -f "$run/slapd.pid" ]; then
		pid=$(cat "$run/slapd.pid")
		kill "$pid" 2>/dev/null || true
		while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
		rm -f "$run/slapd.pid"
	fi
	;;
*)
	echo "usage: slapd.sh start|stop RUNDIR [PORT]" >&2; exit 2
	;;
esac
