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
# A certificate for the https stand-in servers on 127.0.0.1 (localhost), trusted by Mono: made once,
# added to the system's CA list and synced into Mono's store. Servers load standin.pfx from CERT_DIR.
CERT_DIR=/usr/local/share/program-standin
if [ ! -f "$CERT_DIR/standin.pfx" ]; then
  SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO mkdir -p "$CERT_DIR"
  $SUDO openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$CERT_DIR/standin.key" -out "$CERT_DIR/standin.crt" 2>/dev/null
  $SUDO openssl pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 \
    -inkey "$CERT_DIR/standin.key" -in "$CERT_DIR/standin.crt" -out "$CERT_DIR/standin.pfx"
  $SUDO chmod 644 "$CERT_DIR/standin.pfx"
  $SUDO cp "$CERT_DIR/standin.crt" /usr/local/share/ca-certificates/program-standin.crt
  $SUDO update-ca-certificates >/dev/null
  $SUDO cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
