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
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 480x640x24" mono "$install/$exe" "$@"
fi
exec mono "$install/$exe" "$@"
