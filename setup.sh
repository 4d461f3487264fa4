#!/usr/bin/env bash
# Installs what the build, the tests and the programs need (Debian packages). Run as root; safe to run again.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
pkgs="mono-complete libgdiplus xvfb xauth xdotool x11-utils nodejs imagemagick libgtk-3-0 fonts-dejavu-core python3 libpython3.11 tesseract-ocr tesseract-ocr-eng tesseract-ocr-rus"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $missing
fi
# Mono's machine registry gets the Windows profile list that the installer's settings screen reads:
# each folder under /home with an AppData/Roaming folder of its own is an account there.
profiles="/etc/mono/registry/LocalMachine/software/microsoft/windows nt/currentversion/profilelist"
if [ ! -f "$profiles/values.xml" ]; then
  mkdir -p "$profiles"
  echo '<values><value name="ProfilesDirectory" type="string">/home</value></values>' > "$profiles/values.xml"
fi
