// Stand-in for the hosts the update feed, the release notes and the version policy are read from,
// which cannot be reached from here. It listens on 127.0.0.1 only and answers each GET with the file
// of its folder the path names, or 404.
using System.Net;
using System.Net.Sockets;

namespace StaticFileHost;

/// <summary>Serves the files of a folder of its own on 127.0.0.1.</summary>
public sealed class StaticFileServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public StaticFileServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = ServeAsync();
    }

    /// <summary>The address of the folder's root, ending in a slash.</summary>
    public string Url { get; }

    /// <summary>The folder served; removed on dispose.</summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("static-file-host").FullName;

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }

            var file = Path.Combine(Root, context.Request.Url!.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
            {
                var bytes = await File.ReadAllBytesAsync(file);
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            else
            {
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(Root, true);
    }
}
