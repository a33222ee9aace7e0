#!/bin/sh
# Stand-in for the deployment's CheckOutlook2013.bat, which reads the registry for Outlook 2013.
# Here the installed Outlook's version is the variable OUTLOOK_VERSION.
case "$OUTLOOK_VERSION" in 15.*) echo True ;; *) echo False ;; esac
