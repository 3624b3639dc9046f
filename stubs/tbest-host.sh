#!/usr/bin/env bash
# Stand-in for the host program's installation and the vendor's download server, which can't be
# had. Lays the host out in a folder ($TBEST_HOST, /tmp/tbest-host by default) as
# stubs/TBESTFramework/App.cs describes, with the registry key that points at it, starts the
# server stand-in (stubs/server over FTP on 127.0.0.1:2121), runs the command it is given with
# MONO_IOMAP=all and Temp set, then stops the server.
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
host=${TBEST_HOST:-/tmp/tbest-host}
rm -rf "$host"
mkdir -p "$host/Models/MetroRidership" "$host/Tools/AddIns" "$host/Temp" \
  "$host/Workspaces/Default/Tallahassee/Model/MetroRidership" "$host/Workspaces/Default/Tallahassee/Scenarios/Base"
cp -r "$stubs/server" "$host/server"
mkdir -p "$host/server/ModFiles/TBEST50/ModelUpdates"

# An installed model whose equation has product version 2.1.0.15, and an expired licence
echo '[assembly: System.Reflection.AssemblyInformationalVersion("2.1.0.15")]' > "$host/Temp/model.cs"
mcs -target:library -out:"$host/Models/MetroRidership/TBESTModelEquation.dll" "$host/Temp/model.cs"
cp "$host/Models/MetroRidership/TBESTModelEquation.dll" "$host/Workspaces/Default/Tallahassee/Model/MetroRidership/"
printf '%s\n' "ModelName,AddIns,ExpirationDate,ModelSubsciption,ModelURL" \
  "MetroRidership,StopReports,2020-06-30,1,https://www.tbestmods.example/ModFiles/TBEST50/DownloadableModels/MetroRidership" \
  > "$host/Licenses.csv"

# Mono keeps HKLM\SOFTWARE\TBEST\5.0 here
key=/etc/mono/registry/LocalMachine/software/tbest/5.0
mkdir -p "$key"
printf '<values>\n<value name="InstallPath" type="string">%s</value>\n<value name="ActiveWorkspace" type="string">Default</value>\n</values>\n' \
  "$host" > "$key/values.xml"

/usr/bin/python3 -c '
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer
root = sys.argv[1]
FTPHandler.authorizer = DummyAuthorizer()
FTPHandler.authorizer.add_anonymous(root)
FTPHandler.authorizer.override_perm("anonymous", root + "/ModFiles/TBEST50/ModelUpdates", "elrw")
FTPServer(("127.0.0.1", 2121), FTPHandler).serve_forever()
' "$host/server" > "$host/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null && break
  sleep 0.2
done

export MONO_IOMAP=all Temp="$host/Temp"
"$@"
