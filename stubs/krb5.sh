#!/usr/bin/env bash
# A Kerberos realm of the project's own (STATION.TEST) for the SQL Server stand-in's integrated
# logins (Trusted_Connection=yes makes SqlClient ask GSSAPI for a ticket to MSSQLSvc/localhost:PORT).
# Its KDC listens on 127.0.0.1 only and its config lives in the state folder: the system's
# /etc/krb5.conf is never read. Source it:  . stubs/krb5.sh STATE_DIR KDC_PORT SQL_PORT
# It exports KRB5_CONFIG, KRB5_KDC_PROFILE and KRB5CCNAME, and KDC_PID for stopping the KDC.
krb_state=$1 krb_port=$2 krb_sql_port=$3
krb_realm=STATION.TEST
rm -rf "$krb_state" && mkdir -p "$krb_state"
cat > "$krb_state/krb5.conf" <<CONF
[libdefaults]
    default_realm = $krb_realm
    dns_lookup_kdc = false
    dns_lookup_realm = false
    dns_canonicalize_hostname = false
    rdns = false
    udp_preference_limit = 1
    forwardable = true
[realms]
    $krb_realm = {
        kdc = 127.0.0.1:$krb_port
    }
[domain_realm]
    localhost = $krb_realm
CONF
cat > "$krb_state/kdc.conf" <<CONF
[kdcdefaults]
    kdc_listen = 127.0.0.1:$krb_port
    kdc_tcp_listen = 127.0.0.1:$krb_port
[realms]
    $krb_realm = {
        database_name = $krb_state/principal
        key_stash_file = $krb_state/stash
        acl_file = $krb_state/kadm5.acl
    }
[logging]
    kdc = FILE:$krb_state/kdc.log
CONF
export KRB5_CONFIG="$krb_state/krb5.conf" KRB5_KDC_PROFILE="$krb_state/kdc.conf" KRB5CCNAME="FILE:$krb_state/ccache"
kdb5_util create -s -r "$krb_realm" -P station-master >/dev/null
kadmin.local -q "addprinc -pw station station" >/dev/null 2>&1
kadmin.local -q "addprinc -randkey MSSQLSvc/localhost:$krb_sql_port" >/dev/null 2>&1
krb5kdc -P "$krb_state/kdc.pid"
for _ in $(seq 50); do [ -s "$krb_state/kdc.pid" ] && break; sleep 0.1; done
export KDC_PID=$(cat "$krb_state/kdc.pid")
echo station | kinit station >/dev/null
