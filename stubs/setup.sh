#!/usr/bin/env bash
# Installs what a new Debian machine lacks to build and run this repository, and starts the
# directory stand-in (slapd on 127.0.0.1). Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb xauth >/dev/null
fi
chmod +x bin/*
bash ldap/setup.sh
