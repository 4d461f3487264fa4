#!/usr/bin/env bash
# Installs what the build, the tests and the programs need (Debian packages). Run as root; safe to run again.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
pkgs="mono-complete libgdiplus xvfb xauth xdotool imagemagick libgtk-3-0 fonts-dejavu-core"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $missing
fi
