#!/usr/bin/env bash
# Builds the library, Setup, the stand-ins and the example, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
# pwsh (the PowerShell dotnet tool) and the netsh.exe stand-in are found on PATH.
export PATH="$PWD/stubs/netsh:$HOME/.dotnet/tools:$PATH"

mkdir -p stubs/FileCoder/bin
gcc -shared -fPIC -O2 -o stubs/FileCoder/bin/libFileCoder.so stubs/FileCoder/FileCoder.c
dotnet build AlsaNex.slnx -c Release -nologo -clp:ErrorsOnly

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
mono "$runner" tests/Fennotra.WebserverSetup.Shared.Tests/bin/Release/net48/Fennotra.WebserverSetup.Shared.Tests.dll -noshadow -xml TestResults.xml || status=$?
grep -o '<assembly [^>]*>' TestResults.xml | sed -E 's/.* passed="([0-9]+)" failed="([0-9]+)".*/\1 passed, \2 failed/'
exit $status
