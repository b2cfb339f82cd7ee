#!/usr/bin/env bash
# Installs what is missing, builds the whole suite and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-complete libgdiplus xvfb; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build FastFoto.sln -c Release -nologo -v minimal

# The programs keep their config and photos under the profile: the tests get a fresh one.
profile=$(mktemp -d)
trap 'rm -rf "$profile"' EXIT
mkdir "$profile/tmp"
status=0
HOME="$profile" TMPDIR="$profile/tmp" XDG_CONFIG_HOME="$profile/.config" PATH="$PWD/bin:$PATH" MONO_IOMAP=all \
    xvfb-run -a mono bin/xunit.console.exe bin/FastFoto.Tests.dll -noappdomain -parallel none \
    -xml "$profile/results.xml" "$@" || status=$?
python3 - "$profile/results.xml" <<'PY' || true
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"tests: {a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit $status
