#!/usr/bin/env bash
# Starts the stand-in for the 8x8 recording-control API (RecordingControlApi/) in the background,
# on 127.0.0.1:443 for {platformId}.8x8.com, and waits until it answers. Where not done already it
# makes a CA and a certificate for *.8x8.com, trusts the CA on this machine (Mono too), and points
# {platformId}.8x8.com at 127.0.0.1 in /etc/hosts. Needs root.
# Usage: stubs/start-recording-control-api.sh platformId tenantId token [email ...]
# The emails are the agents on a recorded call. Requests and answers go to stubs/.run/recording-control-api.log.
set -euo pipefail
if [ $# -lt 3 ]; then
  echo "usage: $0 platformId tenantId token [email ...]" >&2
  exit 2
fi
platform=$1
stubs=$(cd "$(dirname "$0")" && pwd)
run="$stubs/.run"
mkdir -p "$run"

"$stubs/install-missing.sh" openssl curl ca-certificates ca-certificates-mono

# The CA is made once a machine, and named uniquely, so that Mono's store, which keeps a CA it has
# seen by its name, takes each new one.
certs=/var/lib/clarifypcifor8x8-stand-in
mkdir -p "$certs"
if [ ! -f "$certs/server.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ClarifyPCIFor8x8 test CA $(date +%s)" \
    -keyout "$certs/ca.key" -out "$certs/ca.pem" 2>/dev/null
  openssl req -new -newkey rsa:2048 -nodes -subj "/CN=*.8x8.com" \
    -keyout "$certs/server.key" -out "$certs/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:*.8x8.com\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' > "$certs/server.ext"
  openssl x509 -req -days 825 -in "$certs/server.csr" -CA "$certs/ca.pem" -CAkey "$certs/ca.key" -CAcreateserial \
    -extfile "$certs/server.ext" -out "$certs/server.pem" 2>/dev/null
fi
trusted=/usr/local/share/ca-certificates/clarifypcifor8x8-test-ca.crt
if ! cmp -s "$certs/ca.pem" "$trusted"; then
  cp "$certs/ca.pem" "$trusted"
  update-ca-certificates >/dev/null 2>&1
fi
grep -q "[[:space:]]$platform\.8x8\.com\$" /etc/hosts || echo "127.0.0.1 $platform.8x8.com" >> /etc/hosts

if [ -f "$run/recording-control-api.pid" ]; then
  kill "$(cat "$run/recording-control-api.pid")" 2>/dev/null || true
  sleep 1
fi
dotnet build "$stubs/RecordingControlApi" -o "$run/bin" -nologo -v q >/dev/null
nohup dotnet "$run/bin/RecordingControlApi.dll" "$1" "$2" "$3" "$certs/server.pem" "$certs/server.key" "${@:4}" \
  >> "$run/recording-control-api.log" 2>&1 &
echo $! > "$run/recording-control-api.pid"

for _ in $(seq 60); do
  if curl -s -o /dev/null -X PUT "https://$platform.8x8.com/api/tstats/rccontrol/resume/-/email/-"; then
    echo "8x8 API stand-in answering at https://$platform.8x8.com (log: $run/recording-control-api.log)"
    exit 0
  fi
  sleep 1
done
echo "8x8 API stand-in did not answer; see $run/recording-control-api.log" >&2
exit 1
