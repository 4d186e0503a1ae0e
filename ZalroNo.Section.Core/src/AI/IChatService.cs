/*
 * Declares the help chat's model contract: a configured flag that can be read now or observed, a
 * key setter, a cancellable streamed reply and a history reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;

namespace ZalroNo.Section.Core.AI;

/// <summary>The model behind the help chat.</summary>
public interface IChatService {
    bool IsConfigured { get; }
    IObservable<bool> IsConfiguredObservable { get; }
    void Configure(string apiKey);
    IAsyncEnumerable<string> SendMessageStreamingAsync(string userMessage, CancellationToken ct = default);
    void ClearHistory();
}
