// Stand-in for the licence service's seat backend, which cannot be reached from here. It listens on
// 127.0.0.1 only and always refuses: a seat check-out is answered "not admitted, no licence on file",
// every other route 403. It keeps the paths it was asked for.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using StaticFileHost;

namespace SeatBackend;

/// <summary>A seat backend on this machine that knows no licence key and admits no one.</summary>
public sealed class RefusingSeatBackendServer : LoopbackHttpServer
{
    private readonly ConcurrentQueue<string> _requested = new();

    /// <summary>The backend's base address (Licensing:SeatBackendUrl).</summary>
    public Uri Address => Prefix;

    /// <summary>The paths asked for, in arrival order.</summary>
    public IReadOnlyList<string> Requested => _requested.ToArray();

    protected override async Task HandleAsync(HttpListenerContext context)
    {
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
    }
}
