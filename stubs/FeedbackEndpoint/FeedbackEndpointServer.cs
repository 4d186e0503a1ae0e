// Stand-in for the feedback form's web endpoint, which cannot be reached from here. It listens on
// 127.0.0.1 only, accepts each POST to its address and keeps what it received.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace FeedbackEndpoint;

/// <summary>One request the endpoint accepted.</summary>
/// <param name="Path">The request's path, e.g. "/api/Contact".</param>
/// <param name="ContentType">The request's Content-Type header.</param>
/// <param name="Body">The request body, read as UTF-8.</param>
public sealed record ReceivedFeedback(string Path, string? ContentType, string Body);

/// <summary>
/// A small HTTP endpoint on this machine. POST requests are answered 200 and kept in
/// <see cref="Received"/>; any other method is answered 405 and not kept.
/// </summary>
public sealed class FeedbackEndpointServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentQueue<ReceivedFeedback> _received = new();
    private readonly Task _loop;

    public FeedbackEndpointServer(string path = "api/Contact")
    {
        int port = FreePort();
        Address = new Uri($"http://127.0.0.1:{port}/{path}");
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _loop = Task.Run(ServeAsync);
    }

    /// <summary>The address to post feedback to.</summary>
    public Uri Address { get; }

    /// <summary>What the endpoint accepted, in arrival order.</summary>
    public IReadOnlyList<ReceivedFeedback> Received => _received.ToArray();

    private static int FreePort()
    {
        using TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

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

            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST")
            {
                context.Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                context.Response.Close();
                continue;
            }

            using (StreamReader reader = new(request.InputStream, Encoding.UTF8))
            {
                _received.Enqueue(new ReceivedFeedback(request.Url!.AbsolutePath, request.ContentType, await reader.ReadToEndAsync()));
            }

            context.Response.StatusCode = (int)HttpStatusCode.OK;
            byte[] answer = Encoding.UTF8.GetBytes("Received");
            await context.Response.OutputStream.WriteAsync(answer);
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
