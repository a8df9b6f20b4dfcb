#!/bin/sh
# Stand-in for Active Directory: Debian's slapd on 127.0.0.1:389 with the entries of directory.ldif
# under dc=zalvora,dc=test, read anonymously. Run as root; safe to run again.
set -e
cd "$(dirname "$0")"
base=dc=zalvora,dc=test
preseed() {
  debconf-set-selections <<SEL
slapd slapd/no_configuration boolean false
slapd slapd/domain string zalvora.test
slapd shared/organization string ZalvoRa
slapd slapd/password1 password zalvora
slapd slapd/password2 password zalvora
slapd slapd/purge_database boolean true
slapd slapd/move_old_database boolean true
SEL
}
if ! command -v slapd >/dev/null || ! command -v ldapadd >/dev/null; then
  preseed
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq slapd ldap-utils >/dev/null 2>&1
fi
sed -i 's|^SLAPD_SERVICES=.*|SLAPD_SERVICES="ldap://127.0.0.1:389/ ldapi:///"|' /etc/default/slapd
service slapd restart >/dev/null || service slapd start
if ! ldapsearch -x -H ldap://127.0.0.1 -b $base -s base >/dev/null 2>&1; then
  # Set up before with another domain: make the database anew for ours.
  preseed
  DEBIAN_FRONTEND=noninteractive dpkg-reconfigure -f noninteractive slapd >/dev/null 2>&1
  service slapd restart >/dev/null
fi
ldapadd -c -x -H ldap://127.0.0.1 -D cn=admin,$base -w zalvora -f directory.ldif 2>&1 | grep -v -e '^adding' -e 'Already exists' -e '^$' || true
echo "slapd on 127.0.0.1: $(ldapsearch -x -LLL -H ldap://127.0.0.1 -b $base mail | grep -c '^mail:') entries with mail under $base"
