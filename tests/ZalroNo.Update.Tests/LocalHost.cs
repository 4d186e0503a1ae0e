using System.Net;
using System.Net.Sockets;

namespace ZalroNo.Update.Tests;

/// <summary>
/// Serves the files of a folder on 127.0.0.1, standing in for the update, notes and policy hosts.
/// </summary>
public sealed class LocalHost : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalHost()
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

    public string Url { get; }

    public string Root { get; } = Directory.CreateTempSubdirectory("update-host").FullName;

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

/// <summary>
/// Per-user folders (caches, packages) of the whole test run, under one temp folder.
/// </summary>
public static class TestMachine
{
    public static readonly string AppData = Directory.CreateTempSubdirectory("update-appdata").FullName;

    /// <summary>
    /// LocalApplicationData follows XDG_DATA_HOME on Linux.
    /// </summary>
    public static void Use() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
}

/// <summary>
/// The host program's last-seen version, kept in memory.
/// </summary>
public sealed class LastSeen : ILastSeenVersionProvider
{
    public string? Version;
    public string? GetLastSeenVersion() => Version;
    public void SetLastSeenVersion(string version) => Version = version;
}
