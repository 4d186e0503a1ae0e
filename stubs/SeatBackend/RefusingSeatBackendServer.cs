// Stand-in for the licence service's seat backend, which cannot be reached from here. It listens on
// 127.0.0.1 only and always refuses: a seat check-out is answered "not admitted, no licence on file",
// every other route 403. It keeps the paths it was asked for.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SeatBackend;

/// <summary>A seat backend on this machine that knows no licence key and admits no one.</summary>
public sealed class RefusingSeatBackendServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentQueue<string> _requested = new();
    private readonly Task _loop;

    public RefusingSeatBackendServer()
    {
        using TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(Address.ToString());
        _listener.Start();
        _loop = Task.Run(ServeAsync);
    }

    /// <summary>The backend's base address (Licensing:SeatBackendUrl).</summary>
    public Uri Address { get; }

    /// <summary>The paths asked for, in arrival order.</summary>
    public IReadOnlyList<string> Requested => _requested.ToArray();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            string path = context.Request.Url!.AbsolutePath;
            _requested.Enqueue(path);
            if (path.EndsWith("/api/seat/checkout", StringComparison.Ordinal))
            {
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(
                    Encoding.UTF8.GetBytes("""{"admitted":false,"entitlement":null,"seatsUsed":0}"""));
            }
            else
            {
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }

            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
        try
        {
            _loop.Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException)
        {
        }
    }
}
