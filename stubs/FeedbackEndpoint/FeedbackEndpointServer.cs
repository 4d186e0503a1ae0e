// Stand-in for the feedback form's web endpoint, which cannot be reached from here. It listens on
// 127.0.0.1 only, accepts each POST to its address and keeps what it received.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using StaticFileHost;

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
public sealed class FeedbackEndpointServer : LoopbackHttpServer
{
    private readonly ConcurrentQueue<ReceivedFeedback> _received = new();

    public FeedbackEndpointServer(string path = "api/Contact")
    {
        Address = new Uri($"{Prefix}{path}");
    }

    /// <summary>The address to post feedback to.</summary>
    public Uri Address { get; }

    /// <summary>What the endpoint accepted, in arrival order.</summary>
    public IReadOnlyList<ReceivedFeedback> Received => _received.ToArray();

    protected override async Task HandleAsync(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        if (request.HttpMethod != "POST")
        {
            context.Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
            return;
        }

        using (StreamReader reader = new(request.InputStream, Encoding.UTF8))
        {
            _received.Enqueue(new ReceivedFeedback(request.Url!.AbsolutePath, request.ContentType, await reader.ReadToEndAsync()));
        }

        context.Response.StatusCode = (int)HttpStatusCode.OK;
        byte[] answer = Encoding.UTF8.GetBytes("Received");
        await context.Response.OutputStream.WriteAsync(answer);
    }
}
