using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Telemetry;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// Offers the changes that make a failing design check pass, and applies one on a click.
/// </summary>
public sealed partial class FixLeversViewModel : ReactiveObject, IDisposable
{
    private readonly DesignCheckType _row;
    private readonly IFixLeverService _service;
    private readonly StateStore _store;
    private readonly ITelemetryService _telemetry;
    private readonly EngineerRun<LeverTrial, Checked> _run;
    private readonly CompositeDisposable _subscriptions = [];

    private FixLeverPanel.Found? _found;

    private bool _selected;
    private bool _failing;

    /// <summary>True while this applies a proposed change, so that our own edit does not discard the offer.</summary>
    private bool _applying;

    [Reactive]
    private FixLeverPanel _panel = new FixLeverPanel.Closed();

    [ObservableAsProperty]
    private bool _isOpen;

    [ObservableAsProperty]
    private bool _isChecking;

    [ObservableAsProperty]
    private string _checkingText = "";

    [ObservableAsProperty]
    private ImmutableArray<FixLeverLine> _lines = ImmutableArray<FixLeverLine>.Empty;

    [ObservableAsProperty]
    private string? _note;

    [ObservableAsProperty]
    private bool _offersTheDesignSearch;

    [ObservableAsProperty]
    private string? _appliedText;

    public FixLeversViewModel(
        DesignCheckType row,
        IFixLeverService service,
        StateStore store,
        ITelemetryService telemetry,
        IScheduler main)
    {
        _row = row;
        _service = service;
        _store = store;
        _telemetry = telemetry;
        _run = new EngineerRun<LeverTrial, Checked>(main, Tried, checkedRun => Show(checkedRun.On, checkedRun.Run))
            .DisposeWith(_subscriptions);

        var panel = this.WhenAnyValue(x => x.Panel);

        _isOpenHelper = panel
            .Select(p => p is not FixLeverPanel.Closed)
            .ToProperty(this, x => x.IsOpen)
            .DisposeWith(_subscriptions);

        _isCheckingHelper = panel
            .Select(p => p is FixLeverPanel.Checking)
            .ToProperty(this, x => x.IsChecking)
            .DisposeWith(_subscriptions);

        _checkingTextHelper = panel
            .Select(p => p is FixLeverPanel.Checking checking
                ? FixLeverCopy.CheckingLine(checking.Last, checking.Done)
                : "")
            .ToProperty(this, x => x.CheckingText)
            .DisposeWith(_subscriptions);

        _linesHelper = panel
            .Select(p => p is FixLeverPanel.Found found
                ? ImmutableCollectionsMarshal.AsImmutableArray(found.Run.Levers.Select(FixLeverLine.Of).ToArray())
                : ImmutableArray<FixLeverLine>.Empty)
            .ToProperty(this, x => x.Lines)
            .DisposeWith(_subscriptions);

        _noteHelper = panel
            .Select(NoteOf)
            .ToProperty(this, x => x.Note)
            .DisposeWith(_subscriptions);

        _offersTheDesignSearchHelper = panel
            .Select(p => p is FixLeverPanel.Found && OpenTheDesignSearch is not null)
            .ToProperty(this, x => x.OffersTheDesignSearch)
            .DisposeWith(_subscriptions);

        _appliedTextHelper = panel
            .Select(p => p is FixLeverPanel.Applied applied ? FixLeverCopy.Applied(applied.Change) : null)
            .ToProperty(this, x => x.AppliedText)
            .DisposeWith(_subscriptions);

        // Edits are handled on the same scheduler that updates the panel.
        _ = store.State.ObserveOn(main).Subscribe(OnEdit).DisposeWith(_subscriptions);
    }

    /// <summary>Asks for the open design search, to find a layout.</summary>
    public Action? OpenTheDesignSearch { get; set; }

    /// <summary>
    /// Takes whether the row is selected and failing, and either closes the panel or searches for changes
    /// for the current state.
    /// </summary>
    public void Read(bool selected, bool failing)
    {
        _selected = selected;
        _failing = failing;
        Evaluate();
    }

    [ReactiveCommand]
    private void Stop() => _run.Stop();

    [ReactiveCommand]
    private void FindALayout() => OpenTheDesignSearch?.Invoke();

    [ReactiveCommand]
    private void Apply(FixLeverLine? line)
    {
        if (line is null) return;

        // The offer must still be the current state. Between the read and this, anything else may have been
        // edited, so the check is read once more before anything is applied.
        if (Panel is not FixLeverPanel.Found found || found.On != _store.CurrentState)
        {
            Close();
            Evaluate();
            return;
        }

        // The flag is reset in finally, so a dispatch that throws cannot leave later edits
        // ignored.
        _applying = true;
        bool changed;
        try
        {
            changed = _store.DispatchImmediate(
                EditDescriptors.ApplyFixLever(line.Lever.Change),
                _ => line.Lever.Changed);
        }
        finally
        {
            _applying = false;
        }

        // If the dispatch changed nothing, the panel keeps the offer as it was.
        if (!changed) return;

        // The applied change spends the cached run.
        _found = null;
        // Applied is keyed to the state after the edit, so OnEdit and Evaluate keep it until the
        // state moves again.
        Panel = new FixLeverPanel.Applied(_store.CurrentState, line.Lever.Change);
        _telemetry.TrackEvent("FixLevers.Applied", new Dictionary<string, string>
        {
            ["Kind"] = line.Lever.Kind.GetType().Name,
            ["Check"] = _row.ToString(),
        });
    }

    /// <summary>
    /// Drops the offer once the state is no longer the one it was computed for. Anything the answer depends
    /// on dispatches an edit, so a state other than that one means the answer is stale; our own edit is
    /// spared, because the panel is what it is about.
    /// </summary>
    private void OnEdit(ApplicationState state)
    {
        // Our own edit from Apply must not close the panel, because Apply sets it to Applied right
        // after the dispatch.
        if (_applying) return;

        // A finished run is spent once the state moves off it.
        if (_found is not null && _found.On != state) _found = null;

        // A running search is always stale on an edit, because it was started against an earlier
        // state.
        var stale = Panel switch
        {
            FixLeverPanel.Checking => true,
            FixLeverPanel.Found found => found.On != state,
            FixLeverPanel.Applied applied => applied.To != state,
            FixLeverPanel.Closed or FixLeverPanel.NotForPrestressed => false,
        };
        if (stale) Close();
    }

    private void Evaluate()
    {
        if (!_selected)
        {
            Close();
            return;
        }

        // The change that was just applied stays until the state moves again, whatever the check says.
        if (Panel is FixLeverPanel.Applied applied && applied.To == _store.CurrentState) return;

        // A check that already passes is not worth reading.
        if (!_failing)
        {
            Close();
            return;
        }

        // A search already running is for the current state, since any edit closes it. So it is
        // not restarted.
        if (Panel is FixLeverPanel.Checking) return;

        var state = _store.CurrentState;

        // A finished search for this state is already there, so a return to this state starts no new one.
        // A stopped search is not kept; an edit spends a finished one.
        if (_found is not null && _found.On == state)
        {
            Panel = _found;
            return;
        }

        Start(state);
    }

    private void Close()
    {
        // A search is discarded unstopped, so a selection that lasts a fraction of a second is not a run at all.
        _run.Discard();
        // Setting a fresh Closed only when needed avoids a change notification while the panel is
        // already closed.
        if (Panel is not FixLeverPanel.Closed) Panel = new FixLeverPanel.Closed();
    }

    /// <summary>
    /// Runs the search from the baseline the answer is keyed by, one lever at a time. The run carries its
    /// state, so the panel cannot show it against another.
    /// </summary>
    private void Start(ApplicationState state)
    {
        // Progress starts empty, so the count never carries over from an earlier run.
        Panel = new FixLeverPanel.Checking(null, 0);
        _run.Start(async (progress, stop) =>
        {
            // The result carries the state it was computed for, not whatever is current when it
            // arrives.
            var on = await _service.ProposeFixLeversAsync(state, _row, progress, stop);
            return new Checked(state, on);
        });
    }

    private void Tried(LeverTrial trial)
    {
        var last = trial.Change;
        // The count grows by one per trial. Three trials after Start show Done 3. If the panel is
        // no longer Checking, the count restarts at 1.
        var done = Panel is FixLeverPanel.Checking checking ? checking.Done + 1 : 1;
        Panel = new FixLeverPanel.Checking(last, done);
    }

    private void Show(ApplicationState state, FixLeverRun run)
    {
        Panel = run switch
        {
            FixLeverRun.Ran ran => Found(state, ran),
            FixLeverRun.NotForPrestressedSections => new FixLeverPanel.NotForPrestressed(),
            FixLeverRun.NoLeversForThisCheck
                or FixLeverRun.NoSectionToCheck
                or FixLeverRun.RowNotFailing
                or FixLeverRun.StoppedBeforeBaseline => new FixLeverPanel.Closed(),
        };
    }

    private FixLeverPanel.Found Found(ApplicationState state, FixLeverRun.Ran ran)
    {
        var panel = new FixLeverPanel.Found(state, ran);
        // Only a finished run is kept for reuse. A stopped run is shown once and never brought
        // back.
        _found = ran.End is LeverRunEnd.Finished ? panel : null;
        return panel;
    }

    private static string? NoteOf(FixLeverPanel panel) => panel switch
    {
        FixLeverPanel.Found { Run: { End: LeverRunEnd.Stopped } ran } => FixLeverCopy.Stopped(ran.Tried.Length),
        FixLeverPanel.Found { Run.Levers.IsEmpty: true } => "No single change passes this check.",
        FixLeverPanel.NotForPrestressed => "No changes are offered for a prestressed section.",
        FixLeverPanel.Closed or FixLeverPanel.Checking or FixLeverPanel.Applied or FixLeverPanel.Found => null,
    };

    public void Dispose() => _subscriptions.Dispose();

    private sealed record Checked(ApplicationState On, FixLeverRun Run);
}
