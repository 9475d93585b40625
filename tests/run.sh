#!/usr/bin/env bash
# Builds the program, the stand-ins, the example and the tests, then runs the automated tests under
# Xvfb (the manual tests in namespace Wave.Preboot.tests need a person and are left out).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/uew/uew.csproj -nologo -v q
dotnet build examples/Example.csproj -nologo -v q
dotnet build tests/Tests.csproj -nologo -v q
# the enrollment program stand-in where PrebootManager starts it (see README)
d="/Fabrikam Security/Authentication Manager"
mkdir -p "$d" && install -m 755 stubs/uew/bin/Debug/net48/uew.exe "$d/uew.exe"
ln -sf uew.exe "$d/\\Fabrikam Security\\Authentication Manager\\uew.exe"
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all MONO_REGISTRY_PATH=$(mktemp -d)
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" \
    tests/bin/Debug/net48/Wave.Preboot.Tests.dll --where "namespace != Wave.Preboot.tests" --noresult "$@"
