#!/usr/bin/env bash
# Starts GaldevioUpdated on this machine: builds it, lays out a small station in station/
# (the folders that sample/init.txt names, under station/ instead of C:\), and runs it under
# Mono with the stand-ins of stubs/ (SQL Server, IIS).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
st="$root/station"
dotnet build "$root/JalreNia/JalreNia.csproj" -nologo -v q
mkdir -p "$st/app" "$st/C:"
cp -r "$root/JalreNia/bin/Debug/net48/." "$st/app/"
# Mono maps C:\ nowhere: the station's folder stands in for it (an init.txt already there stays).
[ -f "$st/app/init.txt" ] || sed "s#C:\\\\CHXDTCTY#$st/CHXDTCTY#g" "$root/JalreNia/sample/init.txt" > "$st/app/init.txt"
# C:\init.xml: File.Exists sees the file of that literal name, MONO_IOMAP reads C:/init.xml.
cp "$root/JalreNia/sample/init.xml" "$st/C:\\init.xml"
ln -sf "../C:\\init.xml" "$st/C:/init.xml"
for d in Download Handle Unzip Galdevio/Log AutoSendMail SQLScript TankService PumpService JalreNia \
         GaldevioWebScada DB KTMS GaldevioGateway/TankPumpInventory/Files GaldevioGateway/TankPumpInventory/Log; do
    mkdir -p "$st/CHXDTCTY/$d"
done
touch "$st/CHXDTCTY/GaldevioGateway/TankPumpInventory/Log/Eventlog.dat"
[ -f "$st/applicationHost.config" ] || cat > "$st/applicationHost.config" <<'XML'
<configuration><system.applicationHost><sites>
  <site name="GaldevioWebScada" state="Started" />
</sites></system.applicationHost></configuration>
XML
export IIS_APPLICATIONHOST_CONFIG="$st/applicationHost.config" SQL_STANDIN_DATA="$st/db"
export MONO_IOMAP=all
cd "$st"
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1024x768x24")
exec bash "$root/stubs/services.sh" "${display[@]}" mono app/GaldevioUpdated.exe
