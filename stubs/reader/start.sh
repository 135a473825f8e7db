#!/usr/bin/env bash
# Starts the reader stand-in (reader_standin.py) after building the LD_PRELOAD shim (ptyshim.so)
# that a Mono program needs to open its pseudo-terminal. Arguments go to the stand-in.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -o "$here/ptyshim.so" "$here/ptyshim.c" -ldl
exec python3 "$here/reader_standin.py" "$@"
