#!/bin/sh
# Starts the built Platforma Seçici under Mono with the stand-ins in this folder: its Program
# Files trees, its 1C/1CEStart/ibases.v8i, and its xdg-open first on PATH. The program's own
# arguments (--kyshot=<png>, --kyabout) are passed on.
here=$(cd "$(dirname "$0")" && pwd)
PATH="$here:$PATH" XDG_CONFIG_HOME="$here" ProgramFiles="$here/ProgramFiles" exec env -u ProgramW6432 \
    "ProgramFiles(x86)=$here/ProgramFiles (x86)" mono "$here/../src/PlatformaSecici/bin/Debug/net48/PlatformaSecici.exe" "$@"
