#!/bin/sh
# Stand-in for the deployment's CheckOutlook2016.bat, which reads the registry for Outlook 2016.
# Here the installed Outlook's version is the variable OUTLOOK_VERSION.
case "$OUTLOOK_VERSION" in 16.*) echo True ;; *) echo False ;; esac
