#!/usr/bin/env bash
# Starts the server stand-in and the app pointed at it, as a device would be: the app is opened
# with a .dmsettings file for the server (127.0.0.1:PORT, no secure connection, user demo/demo123).
#
#   stubs/start.sh [PORT] [--exit-after-seconds N]
#
# Builds the solution first if it is not built or a source is newer than the build. PORT defaults
# to 5099. The server's lines are prefixed "[server]"; the host prints one line per screen shown.
# Without --exit-after-seconds the app runs until stdin closes (Ctrl-D). The server is stopped
# when the app exits.
set -euo pipefail
cd "$(dirname "$0")/.."

port=5099
if [[ $# -gt 0 && $1 != --* ]]; then
  port=$1
  shift
fi
host_args=()
while [[ $# -gt 0 ]]; do
  case $1 in
    --exit-after-seconds) host_args+=("$1" "${2:?--exit-after-seconds needs a value}"); shift 2 ;;
    *) echo "usage: $0 [PORT] [--exit-after-seconds N]" >&2; exit 2 ;;
  esac
done

server_dll=stubs/Server/bin/Debug/net10.0/Server.dll
host_dll=stubs/Host/bin/Debug/net10.0/Host.dll
stamp=stubs/Host/bin/.built-by-start  # when this script last built the solution
if [[ ! -f $server_dll || ! -f $host_dll || ! -f $stamp ]] \
   || [[ -n $(find 00*/ stubs/ \( -name '*.cs' -o -name '*.csproj' -o -name '*.xml' -o -name '*.json' \) -not -path '*/bin/*' -not -path '*/obj/*' -newer "$stamp" -print -quit) ]]; then
  echo "Building the solution..."
  mkdir -p "$(dirname "$stamp")" && touch "$stamp.new"
  dotnet build MobileClient.sln -nologo -v quiet >/tmp/dm-start-build.log 2>&1 || { grep -E "error" /tmp/dm-start-build.log >&2; exit 1; }
  mv "$stamp.new" "$stamp"
fi

tmp=$(mktemp -d)
dotnet "$server_dll" --port "$port" > >(sed -u 's/^/[server] /') 2>&1 &
server_pid=$!
trap 'kill "$server_pid" 2>/dev/null; wait "$server_pid" 2>/dev/null; rm -rf "$tmp"' EXIT
for _ in $(seq 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  kill -0 "$server_pid" 2>/dev/null || { echo "The server stand-in did not start (is port $port in use?)." >&2; exit 1; }
  sleep 0.1
done

settings=$tmp/server-$port.dmsettings
cat >"$settings" <<EOF
<settings xmlns="http://www.pelmerel.de/2014/deltamaster/mobile-settings">
  <webService server="127.0.0.1:$port" secureConnection="false" checkServerCertificate="false"
              authenticationMode="Standard" userName="demo" password="demo123"/>
</settings>
EOF
echo "Opening the app with $settings"
dotnet "$host_dll" --open "$settings" "${host_args[@]}"
