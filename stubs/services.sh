#!/usr/bin/env bash
# Starts what the program talks to, unless it already listens: the MQTT broker (Debian's mosquitto,
# installed where missing) on 1883, and the content web service stand-in (the static files in
# stubs/webservice) on 127.0.0.1:8080.
cd "$(dirname "$0")" || exit 1
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if ! command -v mosquitto >/dev/null; then
  { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -yq mosquitto; } >/dev/null || exit 1
fi
listening 1883 || mosquitto -d -p 1883
listening 8080 || { nohup python3 -m http.server 8080 --bind 127.0.0.1 --directory webservice >/dev/null 2>&1 & }
for _ in $(seq 50); do
  listening 1883 && listening 8080 && exit 0
  sleep 0.2
done
echo "services.sh: the broker or the content service did not start" >&2
exit 1
