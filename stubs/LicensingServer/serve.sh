# Sourced by test.sh and example.sh: starts the licensing service stand-in on
# https://localhost:$LICENSING_PORT and stops it when the calling script exits. Installs Mono
# when it is missing, makes a self-signed certificate for localhost and lets Mono trust it.
server_dir=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
if ! command -v mono >/dev/null || ! command -v cert-sync >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel >/dev/null || exit 1
fi
export LICENSING_PORT=${LICENSING_PORT:-5443}
export LICENSING_STATE=${LICENSING_STATE:-$server_dir/state}
export LICENSING_OUTBOX=$LICENSING_STATE/outbox
mkdir -p "$LICENSING_OUTBOX"
# cert-sync keeps one certificate per subject: a subject of its own lets this one replace another
# clone's.
if [ ! -f "$LICENSING_STATE/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost/OU=$(date +%s%N)" -addext subjectAltName=DNS:localhost \
    -keyout "$LICENSING_STATE/key.pem" -out "$LICENSING_STATE/cert.pem" 2>/dev/null || exit 1
fi
cert-sync --quiet --user "$LICENSING_STATE/cert.pem" || exit 1
dotnet build "$server_dir" -nologo -v q -o "$LICENSING_STATE/bin" >/dev/null || exit 1
dotnet "$LICENSING_STATE/bin/LicensingServer.dll" --contentRoot "$server_dir" >"$LICENSING_STATE/server.log" 2>&1 &
server_pid=$!
trap 'kill $server_pid 2>/dev/null' EXIT
for _ in $(seq 60); do
  curl -sk -o /dev/null "https://localhost:$LICENSING_PORT/api/apps" && break
  kill -0 $server_pid 2>/dev/null || { cat "$LICENSING_STATE/server.log"; exit 1; }
  sleep 1
done
