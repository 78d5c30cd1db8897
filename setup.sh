#!/usr/bin/env bash
# Installs what the build, the tests and the tries need on a new machine (Debian). Idempotent.
set -euo pipefail
PACKAGES="mono-devel xvfb xauth libgdiplus mosquitto draco libgdal32 gdal-bin openssl ca-certificates-mono"
missing=""
for p in $PACKAGES; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq $missing
fi
