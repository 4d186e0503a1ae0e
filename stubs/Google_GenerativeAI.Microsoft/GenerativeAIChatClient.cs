// Stand-in for the Google_GenerativeAI.Microsoft package (not served): a Gemini chat client behind IChatClient, written
// from its one caller. It sends the conversation and the offered tools to the Gemini generateContent endpoint and turns
// the answer into text and function calls; with autoCallFunction it runs the called tools itself and asks again.
// The endpoint is Google's unless the setting GOOGLE_GEMINI_BASE_URL (an environment variable) names another.
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.AI;

namespace GenerativeAI.Microsoft;

public sealed class GenerativeAIChatClient : IChatClient
{
    private const int MostToolRounds = 10;
    private readonly HttpClient _http = new()
    {
        BaseAddress = new(Environment.GetEnvironmentVariable("GOOGLE_GEMINI_BASE_URL") ?? "https://generativelanguage.googleapis.com/v1beta/"),
    };
    private readonly string _apiKey;
    private readonly string _model;
    private readonly bool _autoCallFunction;

    public GenerativeAIChatClient(string apiKey, string modelName, bool autoCallFunction = true)
    {
        _apiKey = apiKey;
        _model = modelName;
        _autoCallFunction = autoCallFunction;
    }

    public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        var conversation = messages.ToList();
        for (int round = 0; ; round++)
        {
            var answer = await GenerateAsync(conversation, options, cancellationToken).ConfigureAwait(false);
            var calls = answer.Contents.OfType<FunctionCallContent>().ToList();
            if (!_autoCallFunction || calls.Count == 0 || round >= MostToolRounds)
                return new ChatResponse(answer) { ModelId = _model };

            conversation.Add(answer);
            var results = new List<AIContent>();
            foreach (var call in calls)
            {
                var function = options?.Tools?.OfType<AIFunction>().FirstOrDefault(f => f.Name == call.Name);
                object? result = function is null
                    ? $"No tool is named {call.Name}."
                    : await function.InvokeAsync(new AIFunctionArguments(call.Arguments), cancellationToken).ConfigureAwait(false);
                results.Add(new FunctionResultContent(call.CallId, result));
            }
            conversation.Add(new ChatMessage(ChatRole.Tool, results));
        }
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages,
        ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The whole answer is awaited, including any tool rounds, before the first update is
        // yielded, so every update arrives at once after the request ends; the package instead
        // streams parts from Gemini as they are produced.
        var response = await GetResponseAsync(messages, options, cancellationToken).ConfigureAwait(false);
        foreach (var update in response.ToChatResponseUpdates())
            yield return update;
    }

    public object? GetService(Type serviceType, object? serviceKey = null) =>
        serviceKey is null && serviceType.IsInstanceOfType(this) ? this : null;

    public void Dispose() => _http.Dispose();

    private async Task<ChatMessage> GenerateAsync(IReadOnlyList<ChatMessage> messages, ChatOptions? options,
        CancellationToken cancellationToken)
    {
        var request = new JsonObject { ["contents"] = Contents(messages) };
        var system = string.Join("\n", messages.Where(m => m.Role == ChatRole.System).Select(m => m.Text));
        if (system.Length > 0)
            request["systemInstruction"] = new JsonObject { ["parts"] = new JsonArray(new JsonObject { ["text"] = system }) };
        var declarations = new JsonArray();
        foreach (var function in options?.Tools?.OfType<AIFunction>() ?? [])
        {
            declarations.Add(new JsonObject
            {
                ["name"] = function.Name,
                ["description"] = function.Description,
                ["parameters"] = JsonNode.Parse(function.JsonSchema.GetRawText()),
            });
        }
        if (declarations.Count > 0)
            request["tools"] = new JsonArray(new JsonObject { ["functionDeclarations"] = declarations });

        using var response = await _http.PostAsJsonAsync($"models/{_model}:generateContent?key={Uri.EscapeDataString(_apiKey)}",
            request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Gemini answered {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);

        var body = await response.Content.ReadFromJsonAsync<JsonObject>(cancellationToken).ConfigureAwait(false);
        var contents = new List<AIContent>();
        int call = 0;
        foreach (var part in body?["candidates"]?[0]?["content"]?["parts"]?.AsArray() ?? [])
        {
            if (part?["text"]?.GetValue<string>() is { } text)
                contents.Add(new TextContent(text));
            else if (part?["functionCall"] is JsonObject functionCall)
            {
                var arguments = functionCall["args"]?.Deserialize<Dictionary<string, object?>>() ?? [];
                contents.Add(new FunctionCallContent($"call-{++call}", functionCall["name"]!.GetValue<string>(), arguments));
            }
        }
        return new ChatMessage(ChatRole.Assistant, contents);
    }

    /// <summary>User and assistant turns, tool calls and tool answers as Gemini contents; system turns go apart.</summary>
    private static JsonArray Contents(IEnumerable<ChatMessage> messages)
    {
        var contents = new JsonArray();
        var callNames = new Dictionary<string, string>();
        foreach (var message in messages.Where(m => m.Role != ChatRole.System))
        {
            var parts = new JsonArray();
            foreach (var content in message.Contents)
            {
                switch (content)
                {
                    case TextContent text:
                        parts.Add(new JsonObject { ["text"] = text.Text });
                        break;
                    case FunctionCallContent functionCall:
                        callNames[functionCall.CallId] = functionCall.Name;
                        parts.Add(new JsonObject { ["functionCall"] = new JsonObject
                        {
                            ["name"] = functionCall.Name,
                            ["args"] = JsonSerializer.SerializeToNode(functionCall.Arguments ?? new Dictionary<string, object?>()),
                        } });
                        break;
                    case FunctionResultContent result:
                        parts.Add(new JsonObject { ["functionResponse"] = new JsonObject
                        {
                            ["name"] = callNames.GetValueOrDefault(result.CallId, result.CallId),
                            ["response"] = new JsonObject { ["result"] = JsonSerializer.SerializeToNode(result.Result?.ToString()) },
                        } });
                        break;
                }
            }
            if (parts.Count == 0) continue;
            string role = message.Role == ChatRole.Assistant ? "model" : message.Role == ChatRole.Tool ? "function" : "user";
            contents.Add(new JsonObject { ["role"] = role, ["parts"] = parts });
        }
        return contents;
    }
}
