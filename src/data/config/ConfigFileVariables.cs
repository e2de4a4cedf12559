using System;
using System.IO;

namespace DrataZa.data.config
{
    /// <summary>
    /// The launcher's settings, kept in the config file by ConfigManager. The values below are the
    /// defaults of a first start.
    /// </summary>
    public static class ConfigFileVariables
    {
        public static string launcherVersion = "1.0.0";
        public static string WoWInstallDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WotLK");
        public static string SWGInstallDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SWG-AncientEmpire");
        public static bool SWGInstalled = false;
        public static bool WoWInstalled = false;
    }

    public static class LauncherClientVariables
    {
        public static string discord = "https://discord.example/";
        public static string website = "https://website.example/";
    }

    /// <summary>
    /// The shape of the version file that LauncherUpdater reads; the last entry is the newest.
    /// </summary>
    public class UpdateFile
    {
        public List<UpdateEntry>? Launcher { get; set; }
    }

    public class UpdateEntry
    {
        public string Version { get; set; } = "";
        public string UpdateUrl { get; set; } = "";
    }
}
