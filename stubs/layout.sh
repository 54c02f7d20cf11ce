#!/usr/bin/env bash
# Stand-in host: lays out a SharePoint hive and web application folder in RUN_FOLDER from this
# checkout: both parts' solution manifests, features and layouts, the stand-in's own hive files
# (stubs/Hive) and site (stubs/Site), with /_layouts as a link to the hive's template/layouts and,
# when BIN_FOLDER is given, its assemblies in the site's bin.
# Usage: stubs/layout.sh RUN_FOLDER [BIN_FOLDER]
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run=${1:?usage: layout.sh RUN_FOLDER [BIN_FOLDER]}
rm -rf "$run/hive" "$run/site"
mkdir -p "$run/hive/template/features" "$run/hive/template/layouts" "$run/site"
cp -r "$top/stubs/Hive/." "$run/hive/"
for part in BraleTo.SharePoint.WeatherStation BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL; do
  mkdir -p "$run/hive/solutions/$part"
  cp "$top/$part/manifest.xml" "$run/hive/solutions/$part/"
  cp -r "$top/$part/Features/." "$run/hive/template/features/"
  if [ -d "$top/$part/Layouts" ]; then cp -r "$top/$part/Layouts/." "$run/hive/template/layouts/"; fi
done
mkdir -p "$run/hive/template/features/CcWeatherStation/LogFiles" "$run/hive/template/features/WeldeLia_1043/LogFiles"
cp -r "$top/stubs/Site/." "$run/site/"
ln -s ../hive/template/layouts "$run/site/_layouts"
if [ -n "${2:-}" ]; then
  mkdir -p "$run/site/bin"
  cp "$2"/*.dll "$run/site/bin/"
fi
