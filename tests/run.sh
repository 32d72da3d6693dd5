#!/usr/bin/env bash
# Builds the suite, then runs every test under Mono, inside Xvfb for the windows, with a scratch
# Mono registry shared by the tests and the programs they start.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Suite.sln -nologo -v quiet
scratch=$(mktemp -d)
export MONO_REGISTRY_PATH=$scratch/registry MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
# One test at a time: Mono 6.8 can miss a child's exit when tests start programs in parallel.
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none
