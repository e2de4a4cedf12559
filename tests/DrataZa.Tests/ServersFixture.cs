using System.Net;
using LauncherServers;

namespace DrataZa.Tests;

/// <summary>
/// Starts the servers stand-in and routes every HttpClient through it. The tests share static
/// state (ConfigFileVariables, the DownloadHandlers, HttpClient.DefaultProxy), so they run in one
/// collection.
/// </summary>
public sealed class ServersFixture : IDisposable
{
    public const int Players = 12;
    public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
    public readonly ProxyServer Server = LauncherServers.LauncherServers.Start(0, Players, Data);
    public readonly IWebProxy Proxy;

    public ServersFixture()
    {
        Proxy = new WebProxy($"http://127.0.0.1:{Server.Port}");
        HttpClient.DefaultProxy = Proxy;
    }

    /// <summary>
    /// Routes HttpClient through a responder that answers every address with the given reply,
    /// for bodies the stand-in never sends; the returned object puts the stand-in back.
    /// </summary>
    public IDisposable Reply(Func<(int Status, string Body)> reply)
    {
        var responder = new ProxyServer(0, _ =>
        {
            var (status, body) = reply();
            return (status, System.Text.Encoding.UTF8.GetBytes(body));
        });
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{responder.Port}");
        return new Restore(() => { HttpClient.DefaultProxy = Proxy; responder.Dispose(); });
    }

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }

    public void Dispose() => Server.Dispose();

    public static async Task WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
    }

    /// <summary>Each file the stand-in serves for a game stands in the folder with the same bytes.</summary>
    public static void AssertGameFilesIn(string game, string folder)
    {
        string served = Path.Combine(Data, "games", game);
        foreach (string file in Directory.GetFiles(served, "*", SearchOption.AllDirectories))
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, Path.GetRelativePath(served, file))));
    }
}

[CollectionDefinition("servers")]
public class ServersCollection : ICollectionFixture<ServersFixture> { }

/// <summary>Runs each report at once, so the last one reported is the one that stays.</summary>
public sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
{
    public void Report(T value) => report(value);
}
