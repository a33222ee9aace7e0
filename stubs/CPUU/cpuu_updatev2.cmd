#!/bin/sh
# Stand-in for the deployment's CPUU update script, which updates the user's Outlook profile. It
# needs CPUU.ini beside it, and marks the migration complete in the file MigrationComplete.
cd "$(dirname "$0")"
if [ ! -e CPUU.ini ]; then echo "CPUU.ini not found" >&2; exit 1; fi
touch MigrationComplete
echo "Outlook profile updated"
