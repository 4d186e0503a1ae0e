// Part of the stand-ins for the outside hosts, which cannot be reached from here: the listener the stand-in servers in
// stubs/ share (StaticFileHost, SeatBackend, FeedbackEndpoint, GeminiEndpoint). It takes a free port on 127.0.0.1,
// listens there only and hands each request to the server until it is disposed.
using System.Net;
using System.Net.Sockets;

namespace StaticFileHost;

/// <summary>An HTTP server on a free port of 127.0.0.1; each request goes to <see cref="HandleAsync"/>.</summary>
public abstract class LoopbackHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Task _loop;

    /// <param name="path">The path under the port's root that the server listens on, empty or ending in a slash.</param>
    protected LoopbackHttpServer(string path = "")
    {
        using TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Prefix = new Uri($"http://127.0.0.1:{port}/{path}");
        _listener.Prefixes.Add(Prefix.ToString());
        _listener.Start();
        _loop = Task.Run(ServeAsync);
    }

    /// <summary>The address the server listens on, ending in a slash.</summary>
    protected Uri Prefix { get; }

    /// <summary>Answers one request; the response is closed afterwards.</summary>
    protected abstract Task HandleAsync(HttpListenerContext context);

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

            await HandleAsync(context);
            context.Response.Close();
        }
    }

    public virtual void Dispose()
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
