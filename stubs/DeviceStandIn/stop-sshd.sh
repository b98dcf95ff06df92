#!/bin/sh
# STAND-IN: stops the fault recorder's SSH side that start-sshd.sh started on ADDRESS, not the
# device's software. Run as root: stop-sshd.sh ADDRESS. Nothing to stop is no error.
pidfile=/run/device-stand-in/$1/sshd.pid
pid=$(cat "$pidfile" 2>/dev/null)
if [ -n "$pid" ] && grep -q sshd "/proc/$pid/cmdline" 2>/dev/null; then
    kill "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
fi
rm -f "$pidfile"
