#!/bin/sh
# Stand-in for the deployment's CheckIfComplete.bat, which reads the migration's registry key.
# Here that key is the file MigrationComplete beside this script.
if [ -e "$(dirname "$0")/MigrationComplete" ]; then echo True; else echo False; fi
