#!/usr/bin/env bash
# Fast compile check of stubs + src together (no output kept): prints the compiler's errors.
# Usage: tools/check.sh [outdir]   (each caller may use its own outdir, so checks can run side by side)
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
out=${1:-/tmp/check.$$}
mkdir -p "$out"
ref=$HOME/.nuget/packages/microsoft.netframework.referenceassemblies.net48/1.0.3/build/.NETFramework/v4.8
refs=""
for a in mscorlib System System.Core System.Data System.Data.DataSetExtensions System.Xml System.Xml.Linq System.Web System.Web.Extensions System.Configuration System.Drawing System.Runtime.Serialization System.ComponentModel.DataAnnotations Microsoft.CSharp; do refs="$refs -r:$ref/$a.dll"; done
for f in "$ref"/Facades/*.dll; do refs="$refs -r:$f"; done
refs="$refs -r:/usr/lib/mono/4.5/Mono.Data.Sqlite.dll"
excl="$root/src/.exclude"
find "$root/stubs" "$root/src" -name '*.cs' -not -path '*/obj/*' -not -path '*/bin/*' | sort > "$out/files"
if [ -f "$excl" ]; then grep -v -F -f <(sed "s#^#$root/src/#" "$excl" | grep -v '^$') "$out/files" > "$out/files2"; mv "$out/files2" "$out/files"; fi
dotnet /usr/share/dotnet/sdk/*/Roslyn/bincore/csc.dll -nologo -noconfig -nostdlib -langversion:latest -target:library -out:"$out/all.dll" \
  -nowarn:0168,0219,0162,0618,0649,0414,0108,0114,1998,0169,0067,8632 $refs @"$out/files" 2>&1 | grep -E "error" | sed "s#$root/##"
