#!/bin/sh
# Stand-in for the deployment's CheckOutlook2013Version.bat, which reads Outlook 2013's version
# from the registry. Here that version is the variable OUTLOOK_VERSION.
echo "$OUTLOOK_VERSION"
