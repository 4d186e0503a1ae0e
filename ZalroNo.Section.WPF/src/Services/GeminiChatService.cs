/*
 * Sends user turns to a Gemini model that can call the section tool functions, and keeps the
 * conversation in memory between sends. Configure must get a non-blank key before sends reach the
 * model; it replaces any earlier client and pushes the configured flag to observers. Each send
 * puts the fixed system prompt in front of a copy of the history. The function-invocation layer
 * runs any tool calls, and the method then yields one complete reply or one error text. A failed
 * or cancelled send removes the user turn it added, so the history holds only exchanges that got a
 * reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using ZalroNo.Section.Core.AI;
using ZalroNo.Section.Core.AI.Tools;
using ChatMessage = Microsoft.Extensions.AI.ChatMessage;
using ChatRole = Microsoft.Extensions.AI.ChatRole;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Chat service backed by Google Gemini via <see cref="GenerativeAI.Microsoft"/>.
/// Conversation history lives here.
/// </summary>
public sealed class GeminiChatService : IChatService
{
    private const string ModelId = "gemini-2.5-flash";

    private const string SystemPrompt =
        "You are a structural engineering assistant embedded in ZalroNo Section, " +
        "a concrete section analysis tool based on Eurocode 2. " +
        "Help users configure their analysis by setting geometry, materials, loads, and " +
        "reinforcement using the available tools. Always confirm what you changed. " +
        "Keep responses concise and technically precise. Use metric units (mm, kN, kNm, MPa).";

    private readonly SectionToolFunctions _toolFunctions;
    /// <summary>
    /// Built once in the constructor and passed as the tool list on every request.
    /// </summary>
    private readonly List<AITool> _tools;

    private IChatClient? _chatClient;
    /// <summary>
    /// Holds only user and assistant turns; the system prompt is added per request and never
    /// stored.
    /// </summary>
    private readonly List<ChatMessage> _conversationHistory = [];
    /// <summary>
    /// Starts false, and a BehaviorSubject replays its latest value to each new subscriber.
    /// </summary>
    private readonly BehaviorSubject<bool> _isConfigured = new(false);

    public bool IsConfigured => _isConfigured.Value;
    public IObservable<bool> IsConfiguredObservable => _isConfigured;

    public GeminiChatService(SectionToolFunctions toolFunctions)
    {
        _toolFunctions = toolFunctions;
        // Each public instance method declared on SectionToolFunctions that carries a Description
        // attribute becomes a callable tool bound to the injected instance; methods without the
        // attribute are not exposed to the model.
        _tools = typeof(SectionToolFunctions)
            .GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
            .Where(m => m.GetCustomAttribute<DescriptionAttribute>() != null)
            .Select(m => (AITool)AIFunctionFactory.Create(m, toolFunctions))
            .ToList();

        Serilog.Log.Information("GeminiChatService: registered {ToolCount} tool functions", _tools.Count);
    }

    public void Configure(string apiKey)
    {
        // The old client is disposed before the key is checked, so a blank key also leaves the
        // service with no client.
        _chatClient?.Dispose();
        _chatClient = null;

        if (string.IsNullOrWhiteSpace(apiKey))
        {
            _isConfigured.OnNext(false);
            return;
        }

        var geminiClient = new GenerativeAI.Microsoft.GenerativeAIChatClient(apiKey, ModelId, true);
        // Function invocation lets tool calls requested by the model run and feed back inside the
        // single GetResponseAsync call.
        _chatClient = new ChatClientBuilder(geminiClient)
            .UseFunctionInvocation()
            .Build();

        _isConfigured.OnNext(true);
        Serilog.Log.Information("GeminiChatService: configured with model {Model}", ModelId);
    }

    public void ClearHistory()
    {
        _conversationHistory.Clear();
    }

    public async IAsyncEnumerable<string> SendMessageStreamingAsync(
        string userMessage,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        System.Threading.CancellationToken ct = default)
    {
        if (_chatClient == null)
        {
            yield return "Error: API key not configured. Go to Settings → AI Assistant to set up your key.";
            yield break;
        }

        // The user turn is stored before the request, so it is included in the messages sent and
        // can be removed as the last entry if the send fails.
        _conversationHistory.Add(new ChatMessage(ChatRole.User, userMessage));

        var messages = new List<ChatMessage> { new(ChatRole.System, SystemPrompt) };
        messages.AddRange(_conversationHistory);

        var options = new ChatOptions { Tools = _tools };

        string? errorReply = null;
        string fullResponse = "";

        // No yield inside try/catch — C# disallows yielding within a try. Errors are
        // buffered into errorReply and yielded after the try block to keep the contract.
        try
        {
            // A whole non-streamed response is awaited, so callers get at most one chunk despite
            // the streaming signature.
            var response = await _chatClient.GetResponseAsync(messages, options, ct);
            fullResponse = response.Text ?? "";
        }
        catch (System.Net.Http.HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            errorReply = "Error: Invalid API key. Please check your key in Settings → AI Assistant.";
        }
        catch (System.Net.Http.HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
        {
            errorReply = "Rate limit reached. Please wait a moment and try again.";
        }
        catch (System.Net.Http.HttpRequestException ex)
        {
            Serilog.Log.Warning(ex, "GeminiChatService: HTTP error");
            errorReply = "Network error: " + ex.Message;
        }
        catch (TaskCanceledException)
        {
            // A cancelled send must not leave its user turn in history or every later reply
            // reads as an answer to a question the user abandoned.
            if (_conversationHistory.Count > 0)
                _conversationHistory.RemoveAt(_conversationHistory.Count - 1);
            yield break;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GeminiChatService: unexpected error");
            errorReply = "Error: " + ex.Message;
        }

        // The error path drops the just-added user turn and yields only the error text, so no
        // assistant turn is recorded.
        if (errorReply != null)
        {
            if (_conversationHistory.Count > 0)
                _conversationHistory.RemoveAt(_conversationHistory.Count - 1);
            yield return errorReply;
            yield break;
        }

        // An empty reply is still stored as an assistant turn, which keeps user and assistant
        // turns alternating.
        _conversationHistory.Add(new ChatMessage(ChatRole.Assistant, fullResponse));

        if (!string.IsNullOrEmpty(fullResponse))
            yield return fullResponse;
    }
}
