using DrataZa.data.config;
using Newtonsoft.Json.Linq;

namespace DrataZa.Tests;

[Collection("servers")]
public class LauncherTests
{
    private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public void FirstStartWritesTheDefaultsAndSavedValuesComeBack()
    {
        string configPath = Path.Combine(BaseDirectory, "config.json");
        // Deleting the file, which does nothing if it is absent, makes InitializeConfig take the
        // first-start branch and call SaveConfig.
        File.Delete(configPath);
        try
        {
            ConfigManager.InitializeConfig();

            JObject written = JObject.Parse(File.ReadAllText(configPath));
            Assert.Equal("1.0.0", (string?)written["launcherVersion"]);
            Assert.Equal(Path.Combine(BaseDirectory, "WotLK"), (string?)written["WoWInstallDirectory"]);
            Assert.Equal(Path.Combine(BaseDirectory, "SWG-AncientEmpire"), (string?)written["SWGInstallDirectory"]);
            Assert.False((bool?)written["SWGInstalled"]);
            Assert.False((bool?)written["WoWInstalled"]);

            ConfigFileVariables.launcherVersion = "1.2.3";
            ConfigManager.SaveConfig();
            // Putting the default back before loading proves that 1.2.3 comes from the file.
            ConfigFileVariables.launcherVersion = "1.0.0";
            ConfigManager.LoadConfig();
            Assert.Equal("1.2.3", ConfigFileVariables.launcherVersion);

            // A later start loads the file rather than writing the defaults over it.
            ConfigFileVariables.launcherVersion = "1.0.0";
            ConfigManager.InitializeConfig();
            Assert.Equal("1.2.3", ConfigFileVariables.launcherVersion);
        }
        finally
        {
            ConfigFileVariables.launcherVersion = "1.0.0";
            File.Delete(configPath);
        }
    }

    [Fact]
    public async Task AnUpdateZipLandsTwoFoldersUpAndItsFolderIsRemoved()
    {
        // The file in the 1.0.1 folder is expected to land two levels above the base folder; it is
        // removed first so a leftover cannot pass the test.
        string landed = Path.Combine(LauncherUpdater.GetAncestorDirectory(BaseDirectory, 2), "launcher-notes.txt");
        File.Delete(landed);
        try
        {
            Assert.True(await LauncherUpdater.DownloadAndApplyUpdate("http://updates.example/1.0.1.zip"));

            string served = Path.Combine(ServersFixture.Data, "updates", "1.0.1", "launcher-notes.txt");
            Assert.Equal(File.ReadAllText(served), File.ReadAllText(landed));
            Assert.False(Directory.Exists(Path.Combine(BaseDirectory, "update")));
        }
        finally
        {
            File.Delete(landed);
        }
    }

    [Fact]
    public async Task AFailedUpdateDownloadReturnsFalse()
    {
        Assert.False(await LauncherUpdater.DownloadAndApplyUpdate("http://updates.example/9.9.9.zip"));
    }

    [Fact]
    public void MovingUpPastTheRootThrows()
    {
        string root = Path.GetPathRoot(BaseDirectory)!;
        Assert.Throws<InvalidOperationException>(() => LauncherUpdater.GetAncestorDirectory(root, 1));
    }
}
