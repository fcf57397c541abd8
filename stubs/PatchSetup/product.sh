#!/bin/sh
# Stand-in for the installed product a patch applies to (a host program that is not rebuilt here).
# It creates what Patch_Setup reads of it: the registry key that Patch_Install.ini names, with its Server
# subkey (values InstallDir and Version), in Mono's file-backed registry under $MONO_REGISTRY_PATH,
# and the install folder with a few files.
# usage: product.sh <registry key, e.g. 'SOFTWARE\Example\Product'> <install folder>
set -e
key=$(printf '%s' "$1" | tr '\\' '/' | tr 'A-Z' 'a-z')
dir=$2
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$key/server" "$dir/bin"
printf '<values>\n</values>\n' > "$MONO_REGISTRY_PATH/LocalMachine/$key/values.xml"
printf '<values>\n<value name="InstallDir"\ntype="string">%s</value>\n<value name="Version"\ntype="string">1.0.0.0</value>\n</values>\n' \
    "$dir" > "$MONO_REGISTRY_PATH/LocalMachine/$key/server/values.xml"
printf 'product.dll 1.0.0.0\n' > "$dir/bin/product.dll"
printf 'product.exe 1.0.0.0\n' > "$dir/product.exe"
