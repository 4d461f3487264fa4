#!/usr/bin/env bash
# Builds every project in Program.slnx, then runs every test project: net48 ones under Mono with
# xunit.runner.console, net10 ones with dotnet test; windows open on a private Xvfb display and
# each test project gets a fresh HOME and Mono machine registry, and runs inside it.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build Program.slnx -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
console="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
status=0
for project in tests/*/*.Tests.csproj; do
  name=$(basename "$project" .csproj)
  home=$(mktemp -d)
  export MONO_REGISTRY_PATH=$home/machine
  if grep -q '<TargetFramework>net48<' "$project"; then
    (cd "$home" && HOME=$home xvfb-run -a -s "-screen 0 1280x1024x24" mono "$console" "$root/tests/$name/bin/Release/net48/$name.dll" -parallel none) || status=1
  else
    HOME=$home xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test "$project" -c Release --no-build -nologo || status=1
  fi
  rm -rf "$home"
done
exit $status
