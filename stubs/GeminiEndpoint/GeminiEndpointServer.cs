// Stand-in for the Gemini API's generateContent endpoint, which cannot be reached from here. It listens on 127.0.0.1
// only and answers as a plain echo model: one candidate whose text is the text of the last user turn it was sent.
// It keeps the requests it was sent.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using StaticFileHost;

namespace GeminiEndpoint;

/// <summary>One request the endpoint answered: its path and query, and its JSON body.</summary>
public sealed record ReceivedRequest(string PathAndQuery, JsonObject Body);

/// <summary>A generateContent endpoint on this machine; any other request is answered 404.</summary>
public sealed class GeminiEndpointServer() : LoopbackHttpServer("v1beta/")
{
    private readonly ConcurrentQueue<ReceivedRequest> _received = new();

    /// <summary>The API's base address (GOOGLE_GEMINI_BASE_URL).</summary>
    public Uri Address => Prefix;

    /// <summary>What the endpoint answered, in arrival order.</summary>
    public IReadOnlyList<ReceivedRequest> Received => _received.ToArray();

    protected override async Task HandleAsync(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        if (request.HttpMethod != "POST" || !request.Url!.AbsolutePath.EndsWith(":generateContent", StringComparison.Ordinal))
        {
            context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            return;
        }

        JsonObject body;
        using (StreamReader reader = new(request.InputStream, Encoding.UTF8))
            body = JsonNode.Parse(await reader.ReadToEndAsync())!.AsObject();
        _received.Enqueue(new ReceivedRequest(request.Url.PathAndQuery, body));

        string echo = body["contents"]?.AsArray().LastOrDefault(c => c?["role"]?.GetValue<string>() == "user")?["parts"]?.AsArray()
            .Select(p => p?["text"]?.GetValue<string>()).FirstOrDefault(t => t is not null) ?? "";
        var answer = new JsonObject
        {
            ["candidates"] = new JsonArray(new JsonObject
            {
                ["content"] = new JsonObject { ["role"] = "model", ["parts"] = new JsonArray(new JsonObject { ["text"] = echo }) },
                ["finishReason"] = "STOP",
            }),
        };
        context.Response.StatusCode = (int)HttpStatusCode.OK;
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer.ToJsonString()));
    }
}
