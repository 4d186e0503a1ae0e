using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Whether the duplicate-combination suggestion banner is shown: a set of duplicates is reported and the
/// user hasn't already dismissed the banner for exactly this set. Display-only — it never
/// renames or touches combinations. The dismissal is recorded on the <see cref="UiState"/>.
/// </summary>
public sealed class DuplicateSuggestionBanner : IDisposable
{
    private readonly StateStore _store;
    private readonly Func<UiState, DuplicateSetKey, UiState> _recordDismissal;
    /// <summary>
    /// Starts at null, so the banner stays hidden until a non-null set is reported.
    /// </summary>
    private readonly BehaviorSubject<DuplicateSetKey?> _currentSet = new(null);

    public DuplicateSuggestionBanner(
        StateStore store,
        Func<UiState, DuplicateSetKey?> dismissedSet,
        Func<UiState, DuplicateSetKey, UiState> recordDismissal)
    {
        _store = store;
        _recordDismissal = recordDismissal;
        // Shown only while the reported set is non-null and differs from the dismissed one. A new
        // duplicate set brings the banner back, and reporting null hides it.
        IsShown = _currentSet.CombineLatest(store.UiState.Select(dismissedSet).DistinctUntilChanged())
            .Select(t => t.First is not null && t.First != t.Second)
            .DistinctUntilChanged();
    }

    public IObservable<bool> IsShown { get; }

    /// <summary>Report the newly computed set of duplicate groups (null when there are none).</summary>
    public void Report(DuplicateSetKey? currentSet) => _currentSet.OnNext(currentSet);

    /// <summary>
    /// Records the set last reported, so only that exact set is dismissed.
    /// </summary>
    public void Dismiss() =>
        _store.UpdateUi(ui => _recordDismissal(ui, _currentSet.Value!));

    public void Dispose() => _currentSet.Dispose();
}
