#!/usr/bin/env bash
# Builds every program, the stand-ins in stubs/ and the tests into one folder, out/, as the phone
# keeps the programs in one install folder.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o out/libdevice.so stubs/device/*.c -lm
gcc -shared -fPIC -O2 -Wall -o out/libole32.so stubs/ole32/ole32.c -l:libgdiplus.so.0
# A program that another starts by its phone path (\dir\x.exe) misses its x.exe.config under Mono,
# so the device stand-in is also found under each name the code gives the phone's DLLs.
for n in coredll.dll CoreDLL.dll CoreDll.dll libcoredll.so toolhelp.dll Toolhelp.dll cellcore.dll SamsungMobileSDK_1.dll aygshell.dll; do
  ln -sf libdevice.so "out/$n"
done
for p in 00*/*.csproj 00*/example/*.csproj stubs/*/*.csproj tests/*/*.csproj; do
  [ -f "$p" ] && dotnet build "$p" -nologo -v q -clp:ErrorsOnly
done
for e in out/*.exe; do cp stubs/dllmap.config "$e.config"; done
