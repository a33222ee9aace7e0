#!/bin/sh
# Stand-in for the deployment's CheckOutlook2010.bat, which reads the registry for Outlook 2010.
# Here the installed Outlook's version is the variable OUTLOOK_VERSION.
case "$OUTLOOK_VERSION" in 14.*) echo True ;; *) echo False ;; esac
