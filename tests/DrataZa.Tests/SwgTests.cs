using DrataZa.data.config;
using DrataZa.data.swg;
using DrataZa.pages.swg;

namespace DrataZa.Tests;

[Collection("servers")]
public class SwgTests(ServersFixture servers)
{
    [Fact]
    public async Task PollingShowsTheServerOnlineWithItsPlayers()
    {
        _ = new SWGPageViewModel().LoadServerStatusAsync();

        await ServersFixture.WaitUntil(() => DownloadHandler.SWGStatus.status == "online");
        Assert.Equal("online", DownloadHandler.SWGStatus.status);
        Assert.Equal(ServersFixture.Players, DownloadHandler.SWGStatus.totalPlayerCount);
    }

    [Fact]
    public async Task EachBadReplyHasItsOwnStatus()
    {
        (int Status, string Body) reply = (200, "");
        long stale = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 61;
        using (servers.Reply(() => reply))
        {
            foreach (var (status, body, expected) in new[]
            {
                (200, $"{{\"totalPlayerCount\":7,\"lastUpdated\":{stale}}}", ("offline", 7)),
                (200, " ", ("unreachable", 0)),
                (200, "null", ("invalid", 0)),
                (200, "{not json", ("json_error", 0)),
                (500, "", ("http_error", 0)),
            })
            {
                reply = (status, body);
                Assert.Equal(expected, await Status.GetServerStatusAsync());
            }
        }
    }

    [Fact]
    public async Task InstallFetchesTheManifestFilesAndAPatchRestoresAChangedOne()
    {
        string savedDirectory = ConfigFileVariables.SWGInstallDirectory;
        string folder = Directory.CreateTempSubdirectory().FullName;
        ConfigFileVariables.SWGInstallDirectory = folder;
        // As the page's own Progress callback does, run at once so the last report stays.
        var progress = new InlineProgress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });
        try
        {
            await ManifestManager.CheckAndUpdateFiles(progress, DownloadHandler.ItemREF);
            ServersFixture.AssertGameFilesIn("swg", folder);
            // InlineProgress keeps the last report, which is the final chunk of the last file,
            // with no bytes remaining.
            Assert.Equal(100, DownloadHandler.ItemREF.ProgressPercentage);
            Assert.False(await ManifestManager.CheckPatchRequired(progress));

            // Overwriting the executable changes its SHA-256, so GetChangedFiles lists it again
            // and a patch is required.
            File.WriteAllText(Path.Combine(folder, "Swg-Ancient-Empire.exe"), "changed");
            Assert.True(await ManifestManager.CheckPatchRequired(progress));
            await ManifestManager.RunPatchUpdate(progress, DownloadHandler.ItemREF);
            ServersFixture.AssertGameFilesIn("swg", folder);
        }
        finally
        {
            // The folder setting is static and shared with other tests, so it is restored before
            // the temp folder is deleted.
            ConfigFileVariables.SWGInstallDirectory = savedDirectory;
            Directory.Delete(folder, true);
        }
    }
}
