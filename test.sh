#!/usr/bin/env bash
# Builds everything, then runs every test assembly under Mono and Xvfb, with the registry
# (HKCU in $HOME/.mono/registry, HKLM in $MONO_REGISTRY_PATH) and the device state in a fresh folder.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
install="/Application Data/syvarel/G-Alarm"   # where the programs start each other
mkdir -p "$install" && cp -r out/. "$install/"
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path '*net472*' -name xunit.console.exe | head -1)
tmp=$(mktemp -d)
export HOME=$tmp/home MONO_REGISTRY_PATH=$tmp/registry DEVICE_STATE_DIR=$tmp/device
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/out"
mkdir -p "$HOME" "$MONO_REGISTRY_PATH"
set +e
rc=0
for t in out/*.Tests.dll; do   # one runner each: Mono 6.8 aborts on a second test assembly's AppDomain
  xvfb-run -a -s "-screen 0 480x640x24" mono "$runner" "$t" -noshadow -parallel none | tee -a "$tmp/log"
  r=${PIPESTATUS[0]}; [ "$r" -eq 0 ] || rc=$r
done
set -e
awk '/Total: [0-9]+, Errors/ { gsub(",", ""); t += $3; e += $5; f += $7; s += $9 }
     END { printf "%d passed, %d failed, %d skipped\n", t - e - f - s, e + f, s }' "$tmp/log"
rm -rf "$tmp"
exit $rc
