#!/bin/sh
# Stand-in for the deployment's CheckOutlook2010SP2.bat, which reads Outlook 2010's version
# from the registry. Here that version is the variable OUTLOOK_VERSION.
echo "$OUTLOOK_VERSION"
