// Stand-in for the host program's framework library (TBESTFramework.App), which can't be had.
// A plain stand-in over folders. The host counts as installed when the registry key
// HKLM\SOFTWARE\TBEST\5.0 has InstallPath; BaseLayersPath is that folder with a trailing
// separator, LocalPath the same folder without it. Under it:
//   Models/<model>/                    the installed models
//   Tools/AddIns/<add-in>/             the installed add-ins
//   Workspaces/<workspace>/<system>/   the workspaces and their transit systems; the key's
//                                      ActiveWorkspace value names the active workspace
//   <system>/Model/<model>/            a transit system's own copy of its model
//   <system>/Scenarios/<scenario>/     its scenarios, which run on that model
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using TBESTFramework.Management;

namespace TBESTFramework.App
{
    public class TBESTApplication
    {
        public enum RegistryInstall { TBEST_NoInstall, TBEST_Installed }

        public RegistryInstall RegistryInstallation =>
            KeyValue("InstallPath").Length == 0 ? RegistryInstall.TBEST_NoInstall : RegistryInstall.TBEST_Installed;

        public string BaseLayersPath { get; private set; }
        public string LocalPath { get; private set; }
        public TBESTWorkspaces Workspaces { get; set; }
        public TBESTWorkspace ActiveWorkspace { get; set; }
        public TransitSystems TransitSystems { get; set; }

        internal static string KeyValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TBEST\5.0"))
                return key?.GetValue(name)?.ToString() ?? "";
        }

        public bool Load()
        {
            LocalPath = KeyValue("InstallPath").TrimEnd(Path.DirectorySeparatorChar);
            BaseLayersPath = LocalPath + Path.DirectorySeparatorChar;
            return LocalPath.Length > 0;
        }

        // The host reads its download settings here; the stand-in has none.
        public Task LoadDownloadSettings() => Task.CompletedTask;
    }

    public class TBESTWorkspaces
    {
        private readonly TBESTApplication app;

        public TBESTWorkspaces(TBESTApplication app) { this.app = app; }

        public List<TBESTWorkspace> List { get; } = new List<TBESTWorkspace>();

        public Task<bool> Load()
        {
            string folder = Path.Combine(app.LocalPath, "Workspaces");
            if (!Directory.Exists(folder)) return Task.FromResult(false);
            string active = TBESTApplication.KeyValue("ActiveWorkspace");
            List.Clear();
            List.AddRange(Directory.GetDirectories(folder).Select(n => new TBESTWorkspace(n, Path.GetFileName(n) == active)));
            return Task.FromResult(true);
        }
    }

    public class TBESTWorkspace
    {
        internal readonly string Folder;

        internal TBESTWorkspace(string folder, bool isActive) { Folder = folder; IsActive = isActive; }

        public bool IsActive { get; }
    }
}
