// Part of the stand-in for the launcher's servers (see LauncherServers.cs): a plain HTTP/1.1
// listener on 127.0.0.1 that takes the requests an HTTP client sends through a proxy
// ("GET http://host/path HTTP/1.1") and answers each from a function of the requested address.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LauncherServers;

public sealed class ProxyServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly Func<Uri, (int Status, byte[] Body)> answer;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>Port 0 takes a free port; Port tells which.</summary>
    public ProxyServer(int port, Func<Uri, (int Status, byte[] Body)> answer)
    {
        this.answer = answer;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptLoop();
    }

    private async Task AcceptLoop()
    {
        try
        {
            while (true)
                _ = Serve(await listener.AcceptTcpClientAsync());
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    // One request a connection: GET requests carry no body, and each answer closes the connection.
    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (await reader.ReadLineAsync() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }

                (int status, byte[] body) = request.Length == 3 && request[0] == "GET"
                    && Uri.TryCreate(request[1], UriKind.Absolute, out Uri? uri)
                    ? answer(uri)
                    : (404, Array.Empty<byte>());

                string head = $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                await stream.WriteAsync(body);
            }
            catch (IOException) { }
        }
    }

    public void Dispose() => listener.Stop();
}
