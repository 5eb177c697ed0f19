#!/usr/bin/env bash
# ./run.sh test  : installs what is missing, builds every part and runs the tests.
# ./run.sh start : builds and starts the program under Mono, as the agent's settings configure it.
# Both start the stand-ins that they need: the 8x8 API stand-in and, where there is no display, Xvfb;
# both stop them again on the way out.
set -euo pipefail
cd "$(dirname "$0")"
stubs/install-missing.sh mono-complete xvfb python3

cleanup() {
  [ -f stubs/.run/recording-control-api.pid ] && kill "$(cat stubs/.run/recording-control-api.pid)" 2>/dev/null
  [ -n "${xvfb:-}" ] && kill "$xvfb" 2>/dev/null
  true
}
trap cleanup EXIT
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  if [ ! -e /tmp/.X11-unix/X99 ]; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    xvfb=$!
    while [ ! -e /tmp/.X11-unix/X99 ]; do sleep 0.2; done
  fi
fi

case "${1:-}" in
  test)
    stubs/start-recording-control-api.sh test t1 secret agent@example.com
    dotnet test tests
    ;;
  start)
    settings="${XDG_CONFIG_HOME:-$HOME/.config}/ClarifyPCIFor8x8"
    if [ ! -f "$settings/tenantAppSettings.config" ]; then
      echo "No tenant settings in $settings/tenantAppSettings.config: write them as the README shows." >&2
      exit 1
    fi
    # The stand-in is started for the tenant of the settings, with the agent's saved email (or
    # agent@example.com) on a recorded call.
    read -r platform tenant token email < <(python3 - "$settings" <<'PY'
import json, os, sys
def read(name):
    path = os.path.join(sys.argv[1], name)
    values = json.load(open(path)) if os.path.exists(path) else {}
    return {key.upper(): value for key, value in (values or {}).items()}
tenant, user = read("tenantAppSettings.config"), read("userAppSettings.config")
print(tenant.get("PLATFORMID"), tenant.get("TENANTID"), tenant.get("APPLICATIONAUTHORISATIONTOKEN"), user.get("EMAILADDRESS") or "agent@example.com")
PY
)
    stubs/start-recording-control-api.sh "$platform" "$tenant" "$token" "$email"
    dotnet build ClarifyPCIFor8x8 -nologo -v q
    echo "Starting ClarifyPCIFor8x8 on display $DISPLAY; its logs are in ClarifyPCIFor8x8/bin/Debug/net48/logs"
    (cd ClarifyPCIFor8x8/bin/Debug/net48 && mono ClarifyPCIFor8x8.exe)
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
