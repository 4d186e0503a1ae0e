/*
 * A chat view model that sends the user's text to a chat service and streams the reply into a
 * bound message list. Messages live in a SourceList that is bound to Messages. Send adds the user
 * message and an empty assistant placeholder, then replaces the last item as chunks arrive. Cancel
 * trips the token source that belongs to the running Send, and IsConfigured follows the service on
 * the main thread.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.AI;
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.AI;

public partial class ChatViewModel : ReactiveObject, IDisposable
{
    private readonly IChatService _chatService;
    private readonly SourceList<ChatMessage> _messageSource = new();
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Set only while a Send runs, then disposed and nulled in its finally block; Cancel and
    /// Dispose do nothing when it is null.
    /// </summary>
    private CancellationTokenSource? _currentCts;

    public ReadOnlyObservableCollection<ChatMessage> Messages { get; }

    [Reactive] private string _inputText = "";
    [Reactive] private bool _isResponding;
    [Reactive] private bool _isConfigured;

    public ChatViewModel(IChatService chatService)
    {
        _chatService = chatService;
        // Bind keeps Messages in step with _messageSource, and _subscriptions owns that link.
        _messageSource.Connect()
            .Bind(out var messages)
            .Subscribe()
            .DisposeWith(_subscriptions);
        Messages = messages;

        _chatService.IsConfiguredObservable
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Subscribe(configured => IsConfigured = configured)
            .DisposeWith(_subscriptions);
    }

    [ReactiveCommand(CanExecute = nameof(CanSend))]
    private async Task Send()
    {
        // Whitespace-only input returns here without clearing InputText or adding any message.
        var text = InputText.Trim();
        if (string.IsNullOrEmpty(text)) return;

        // Emptying InputText and raising IsResponding both turn CanSend false until the finally
        // block runs.
        InputText = "";
        IsResponding = true;

        _messageSource.Add(new ChatMessage(ChatRole.User, text, DateTime.Now));

        var streamingMessage = new ChatMessage(ChatRole.Assistant, "", DateTime.Now, IsStreaming: true);
        _messageSource.Add(streamingMessage);

        _currentCts = new CancellationTokenSource();
        // Each replacement carries the whole reply so far, not just the newest chunk.
        var accumulated = "";

        try
        {
            await foreach (var chunk in _chatService.SendMessageStreamingAsync(text, _currentCts.Token))
            {
                accumulated += chunk;
                var updated = streamingMessage with { Content = accumulated };
                // Each chunk replaces the last item, the streaming placeholder. A Clear during the
                // stream empties the list, and the chunk is then not shown.
                if (_messageSource.Count > 0)
                    _messageSource.ReplaceAt(_messageSource.Count - 1, updated);
            }

            var final = streamingMessage with { Content = accumulated, IsStreaming = false };
            if (_messageSource.Count > 0)
                _messageSource.ReplaceAt(_messageSource.Count - 1, final);

            // A reply that starts with one of these prefixes replaces the finished assistant
            // message with an Error-role message holding the same text.
            if (accumulated.StartsWith("Error:", StringComparison.Ordinal) ||
                accumulated.StartsWith("Network error:", StringComparison.Ordinal) ||
                accumulated.StartsWith("Rate limit", StringComparison.Ordinal))
            {
                var errorMsg = new ChatMessage(ChatRole.Error, accumulated, DateTime.Now);
                if (_messageSource.Count > 0)
                    _messageSource.ReplaceAt(_messageSource.Count - 1, errorMsg);
            }
        }
        catch (OperationCanceledException)
        {
            // The placeholder is removed only if no chunk arrived; a partial reply stays as it was
            // last shown.
            if (string.IsNullOrEmpty(accumulated) && _messageSource.Count > 0)
                _messageSource.RemoveAt(_messageSource.Count - 1);
        }
        finally
        {
            IsResponding = false;
            _currentCts?.Dispose();
            _currentCts = null;
        }
    }

    /// <summary>
    /// For example, text "hi" while idle and configured gives true, but the same text during a
    /// reply gives false.
    /// </summary>
    private IObservable<bool> CanSend =>
        this.WhenAnyValue(x => x.InputText, x => x.IsResponding, x => x.IsConfigured,
            (text, responding, configured) => !string.IsNullOrWhiteSpace(text) && !responding && configured);

    [ReactiveCommand]
    private void Clear()
    {
        // Both the shown list and the service's own history are emptied, so the next Send starts
        // without context.
        _messageSource.Clear();
        _chatService.ClearHistory();
    }

    [ReactiveCommand]
    private void Cancel()
    {
        _currentCts?.Cancel();
    }

    public void SendExample(string exampleText)
    {
        InputText = exampleText;
        // Execute does not consult CanSend, so its conditions are checked here; Execute is cold,
        // so Subscribe is what starts it.
        if (IsResponding || !IsConfigured) return;
        SendCommand.Execute().Subscribe();
    }

    public void Dispose()
    {
        // Cancelling first stops a running stream before its token source is disposed.
        _currentCts?.Cancel();
        _currentCts?.Dispose();
        _messageSource.Dispose();
        _subscriptions.Dispose();
    }
}
