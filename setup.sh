#!/usr/bin/env bash
# Installs what both programs need to build, test and run on Debian: the packages named in
# shared/NOTES.md, and the mgcb-ffmpeg / mgcb-ffprobe links that the content builder looks up on
# PATH (/usr/local/bin is on every PATH). Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
PACKAGES="libsdl2-2.0-0 libopenal1 libopenal-dev libfreeimage-dev ffmpeg fonts-dejavu-core xvfb xauth"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q --no-install-recommends $PACKAGES
fi
ln -sf /usr/bin/ffmpeg /usr/local/bin/mgcb-ffmpeg

ln -sf /usr/bin/ffprobe /usr/local/bin/mgcb-ffprobe
