using System.Reactive.Disposables;
using System.Reactive.Linq;

using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// View-local state decider for the "results changed" mark on the Results ribbon tab.
/// Watches the computed run, marks the read once the results page is visible, and shows the
/// mark when a fresh run's verdict differs from the stored snapshot.
/// Disposable: owns its reactive subscriptions.
/// </summary>
public sealed partial class ResultsChangedMarkViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;

    [Reactive]
    private bool _isShown;

    private readonly CompositeDisposable _subscriptions = new();

    public ResultsChangedMarkViewModel(
        IDesignCheckRunProvider runProvider,
        IObservable<bool> resultsPageVisible,
        StateStore stateStore)
    {
        _stateStore = stateStore;

        var lastRead = _stateStore.State
            .Select(s => s.LastReadResults)
            .DistinctUntilChanged();

        // distinct the visibility signal only - run emissions must reach Apply even when two
        // successive runs share an identical Inputs.State (value equality), and the last-read
        // snapshot must reach Apply on every change so a tab switch trips it
        resultsPageVisible
            .DistinctUntilChanged()
            .CombineLatest(runProvider.Results, lastRead, (visible, computed, read) => (visible, computed, read))
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Subscribe(t => Apply(t.visible, t.computed, t.read))
            .DisposeWith(_subscriptions);
    }
    /// <summary>
    /// Runs on the main thread, and only once each of the three sources has emitted, since
    /// CombineLatest waits for all of them.
    /// </summary>
    private void Apply(bool resultsPageVisible, Computed<ZalroNo.Section.Core.Models.DesignChecks.DesignCheckRun> computed, ResultsReadSet lastRead)
    {
        var run = computed.Answer;
        // A run without an answer leaves the mark as it was.
        if (run is null) return;
        if (resultsPageVisible)
        {
            // While the page is visible, every run is recorded as read, so the mark stays cleared.
            _stateStore.NoteResultsRead(ResultsChangedMarkProjection.Capture(run));
            IsShown = false;
            return;
        }
        // With the page hidden, the mark shows only when this run differs from the last snapshot
        // read.
        IsShown = ResultsChangedMarkProjection.Differs(lastRead, run);
    }

    public void Dispose() => _subscriptions.Dispose();
}
