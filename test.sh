#!/usr/bin/env bash
# Builds everything and runs the tests under Mono against the licensing service stand-in.
set -eu
cd "$(dirname "$0")"
source stubs/LicensingServer/serve.sh
dotnet build -nologo -v q example
MONO_IOMAP=all dotnet test tests -nologo
