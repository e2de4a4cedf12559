using DrataZa.data.swg;
using DrataZa.data.wotlk;
using DrataZa.pages.wotlk;
using DownloadHandler = DrataZa.data.wotlk.DownloadHandler;
using DownloadItem = DrataZa.data.wotlk.DownloadItem;

namespace DrataZa.Tests;

[Collection("servers")]
public class WowTests(ServersFixture servers)
{
    [Fact]
    public async Task PollingShowsTheServerOnlineWithItsPlayers()
    {
        _ = new WotlkPageViewModel().LoadServerStatusAsync();

        // WaitUntil gives up after 100 polls of 100 ms, leaving the Assert below to report a
        // server that never came online.
        await ServersFixture.WaitUntil(() => DownloadHandler.Status.status == "online");
        Assert.Equal("online", DownloadHandler.Status.status);
        Assert.Equal(ServersFixture.Players, DownloadHandler.Status.players);
    }

    [Fact]
    public async Task EachOddReplyHasItsOwnStatus()
    {
        (int Status, string Body) reply = (200, "");
        using (servers.Reply(() => reply))
        {
            // A body with players but no status is expected to give pickles, a null body gives
            // unknown with 0 players, and a 500 gives error.
            foreach (var (status, body, expected) in new[]
            {
                (200, "{\"players\":3}", ("pickles", 3)),
                (200, "null", ("unknown", 0)),
                (500, "", ("error", 0)),
            })
            {
                reply = (status, body);
                Assert.Equal(expected, await Status.GetServerStatusAsync());
            }
        }
    }

    [Fact]
    public async Task VerifyInstallsTheWoWFilesIntoAnEmptyFolder()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The call the WoW page's VerifyFiles makes, with its address and folder.
            await ManifestManager.UpdateFiles("http://wowpatch.example/manifest.json", folder,
                new InlineProgress<DownloadItem>(item => DownloadHandler.ItemREF.FileName = item.FileName));

            ServersFixture.AssertGameFilesIn("wow", folder);
            Assert.Equal("Wow.exe", DownloadHandler.ItemREF.FileName);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
