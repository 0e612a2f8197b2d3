#!/bin/bash
# Starts the carton-label program with its stand-ins from stubs/: the time server, a socat
# pseudo-terminal pair as the badge reader (write a line to $READER to scan a badge), and the
# program itself, with the reader's other end over /dev/ttyS0 in its own mount namespace.
# Keys are read from standard input; what this starts ends with the program.
cd "$(dirname "$0")"
APP=/home/user/apps/Valtatia/PCSPrinterInterface
READER=${READER:-/tmp/badge-reader}
EXE=src/bin/Debug/net48/PCSPrinterInterface.exe
TIME_SERVER=stubs/TimeServer/bin/Debug/net48/TimeServer.exe
[ -f "$EXE" ] && [ -f "$TIME_SERVER" ] || dotnet build -nologo -v q PCSPrinterInterface.slnx >&2 || exit 1
mkdir -p "$APP"
[ -f "$APP/AppSettings.xml" ] || cp src/AppSettings.xml "$APP/"
[ -f "$APP/Aus_Growth_Logo.bmp" ] || cp src/Aus_Growth_Logo.bmp "$APP/"
PIDS=""
trap 'kill $PIDS 2>/dev/null' EXIT
if [ -z "$NO_TIME_SERVER" ]; then
    mono "$TIME_SERVER" & PIDS="$PIDS $!"
fi
rm -f "$READER" "$READER.port"
socat pty,raw,echo=0,link="$READER" pty,raw,echo=0,link="$READER.port" & PIDS="$PIDS $!"
for i in $(seq 50); do [ -e "$READER.port" ] && [ -e "$READER" ] && break; sleep 0.1; done
unshare -m sh -c 'mount --bind "$1" /dev/ttyS0 && exec mono "$2"' sh "$(readlink -f "$READER.port")" "$EXE"
