// The stand-in for the launcher's servers. The real ones are not rebuilt; this answers, from a
// data folder, every address the launcher asks through its HTTP proxy setting:
//   http://updates.example/<any>.json         the version file, one entry per folder updates/<version>/
//   http://updates.example/<version>.zip       that folder, zipped
//   http://swgstatus.example/status.txt        SWG status, reported now, with the given player count
//   http://wowstatus.example/status.php        WoW status, online, with the given player count
//   http://patchnotes.example/swg/README.md    patchnotes/README.md
//   http://swgpatch.example/manifest.json      the manifest of games/swg/, and its files under /files/
//   http://wowpatch.example/manifest.json      the manifest of games/wow/, and its files under /files/
// Anything else is 404.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LauncherServers;

public static class LauncherServers
{
    private static readonly (int, byte[]) NotFound = (404, Array.Empty<byte>());

    /// <summary>Usage: LauncherServers [port, default 8055] [players, default 0]</summary>
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8055;
        int players = args.Length > 1 ? int.Parse(args[1]) : 0;
        using ProxyServer server = Start(port, players, Path.Combine(AppContext.BaseDirectory, "data"));
        Console.WriteLine($"Launcher servers stand-in on 127.0.0.1:{server.Port}; set HTTP_PROXY=http://127.0.0.1:{server.Port}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static ProxyServer Start(int port, int players, string dataDirectory)
    {
        return new ProxyServer(port, uri => Answer(uri, players, dataDirectory));
    }

    private static (int, byte[]) Answer(Uri uri, int players, string data)
    {
        string path = Uri.UnescapeDataString(uri.AbsolutePath);
        string updates = Path.Combine(data, "updates");
        switch (uri.Host, path)
        {
            case ("updates.example", _) when path.EndsWith(".zip"):
                string folder = Path.Combine(updates, Path.GetFileNameWithoutExtension(path));
                if (!Directory.Exists(folder)) return NotFound;
                var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(folder, zip);
                return (200, zip.ToArray());
            case ("updates.example", _) when path.EndsWith(".json"):
                var versions = Directory.GetDirectories(updates).Select(Path.GetFileName).OrderBy(v => Version.Parse(v!));
                return Json(new { Launcher = versions.Select(v => new { Version = v, UpdateUrl = $"http://updates.example/{v}.zip" }) });
            case ("swgstatus.example", "/status.txt"):
                return Json(new { totalPlayerCount = players, lastUpdated = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            case ("wowstatus.example", "/status.php"):
                return Json(new { status = "online", players });
            case ("patchnotes.example", "/swg/README.md"):
                return FileAnswer(Path.Combine(data, "patchnotes", "README.md"));
            case ("swgpatch.example" or "wowpatch.example", _):
                string game = Path.Combine(data, "games", uri.Host.StartsWith("swg") ? "swg" : "wow");
                if (path == "/manifest.json") return Json(new { Manifest = Manifest(game, uri.Host) });
                return path.StartsWith("/files/") ? FileAnswer(Path.Combine(game, path["/files/".Length..])) : NotFound;
            default:
                return NotFound;
        }
    }

    private static IEnumerable<object> Manifest(string game, string host)
    {
        foreach (string file in Directory.GetFiles(game, "*", SearchOption.AllDirectories).Order())
        {
            string relative = Path.GetRelativePath(game, file).Replace('\\', '/');
            yield return new
            {
                Name = Path.GetFileName(file),
                Path = relative,
                Url = $"http://{host}/files/{relative}",
                Hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))),
                Size = new FileInfo(file).Length
            };
        }
    }

    private static (int, byte[]) FileAnswer(string file) => File.Exists(file) ? (200, File.ReadAllBytes(file)) : NotFound;

    private static (int, byte[]) Json(object value) => (200, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value)));
}
