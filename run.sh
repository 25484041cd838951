#!/usr/bin/env bash
# Installs out/ into the phone's install folder, \Application Data\syvarel\G-Alarm\ (here
# /Application Data/syvarel/G-Alarm/), and starts one program there the way the phone does:
#   bash run.sh ga_clean.exe
# A program with a window runs under Xvfb on a phone-sized screen when no display is set.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
install="/Application Data/syvarel/G-Alarm"
mkdir -p "$install"
cp -r "$here/out/." "$install/"
export MONO_IOMAP=all LD_LIBRARY_PATH="$install${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exe=$1; shift
case "$exe" in
  ga_clean.exe|GAlarmReload.exe) exec mono "$install/$exe" "$@" ;;
esac
# The alarm screen plays through the media player stand-in on 127.0.0.1:10717, started unless one listens.
if [ "$exe" = GAlarmScreen.exe ] && ! (exec 3<>/dev/tcp/127.0.0.1/10717) 2>/dev/null; then
  mono "$install/MediaPlayer.exe" &
fi
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 480x640x24" mono "$install/$exe" "$@"
fi
exec mono "$install/$exe" "$@"
