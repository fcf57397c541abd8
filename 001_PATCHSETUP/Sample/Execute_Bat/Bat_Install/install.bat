#!/bin/sh
echo "install.bat $*" >> "$SystemDrive/tool_calls.log"
