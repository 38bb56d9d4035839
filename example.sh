#!/usr/bin/env bash
# Starts the licensing service stand-in and the example against it: bash example.sh you@example.com
set -eu
cd "$(dirname "$0")"
email=${1:?usage: bash example.sh you@example.com}
source stubs/LicensingServer/serve.sh
dotnet build -nologo -v q example >/dev/null
echo "The stand-in mails sign-in tokens to $LICENSING_OUTBOX/$email.txt"
MONO_IOMAP=all mono example/bin/Debug/net48/Example.exe "$email" "localhost:$LICENSING_PORT"
