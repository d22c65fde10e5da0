#!/usr/bin/env bash
# Builds every part of the solution (the net48 programs included) and runs the tests.
# On Linux it first puts the WindowsDesktop shared framework beside the installed .NET runtime,
# taken from NuGet, so that the test host can load the WPF-typed code (no window is ever shown).
# Those assemblies are precompiled for Windows; DOTNET_ReadyToRun=0 makes the runtime use their IL.
set -euo pipefail
cd "$(dirname "$0")"
ver=$(dotnet --list-runtimes | awk '$1 == "Microsoft.NETCore.App" { v = $2 } END { print v }')
rid=win-x64; [ "$(uname -m)" = aarch64 ] && rid=win-arm64
props="-p:WindowsDesktopRuntimeVersion=$ver -p:WindowsDesktopRid=$rid"
dotnet restore ToolSet.sln $props
if [ "$(uname)" = Linux ]; then
  dest="$(dirname "$(readlink -f "$(command -v dotnet)")")/shared/Microsoft.WindowsDesktop.App/$ver"
  if [ ! -f "$dest/PresentationFramework.dll" ]; then
    pkg="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.windowsdesktop.app.runtime.$rid/$ver"
    mkdir -p "$dest"
    cp -r "$pkg/runtimes/$rid/lib/net10.0/"* "$dest/"
  fi
fi
dotnet build ToolSet.sln --no-restore $props
DOTNET_ReadyToRun=0 dotnet test ToolSet.sln --no-build $props "$@"
