#!/bin/sh
# Stand-in for the deployment's StartCpuu.bat: runs the script named by its argument from its own
# folder.
cd "$(dirname "$0")" && exec "./$1"
