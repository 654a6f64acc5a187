#!/usr/bin/env bash
# Runs a command with the stand-ins in place: the portal stand-in (portal/portal.py) on a free
# loopback port, reached through http_proxy, and the browser-engine stand-in (engine/, loaded by
# Mono as mono-webkit.dll from beside the program when MONO_BROWSER_ENGINE=webkit).
# Usage: stubs/run.sh COMMAND [ARG...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 "$here/portal/portal.py" "$port" 2> "${TMPDIR:-/tmp}/portal-$port.log" &
pid=$!
trap 'kill $pid 2> /dev/null' EXIT
for i in $(seq 50); do
  python3 -c "import socket; socket.create_connection(('127.0.0.1', $port))" 2> /dev/null && break
  sleep 0.1
done
export http_proxy=http://127.0.0.1:$port MONO_BROWSER_ENGINE=webkit MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi
