#!/bin/sh
# Stand-in for the Windows tools Patch_Setup runs: gacutil.exe (Gacutil\ beside the setup), regasm.exe
# (%windir%\Microsoft.NET\Framework\<version>\), regsvr32.exe and sc.exe (on PATH). It records the call,
# the tool's name and its arguments, as one line in $SystemDrive/tool_calls.log and exits 0.
printf "%s\n" "$(basename "$0") $*" >> "${SystemDrive:-/tmp}/tool_calls.log"
exit 0
