using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Controls.EditHistory;
using ZalroNo.Telemetry;
using ReactiveUI;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// Backs the undo/redo toolbar and the edit history window: the undo, redo and jump commands,
/// the tool tips, the flyout state, and the command that opens the history through a given
/// door, with telemetry for travels and opens.
/// </summary>
public sealed class EditHistoryToolbarViewModel : ReactiveObject, IDisposable
{
    /// <summary>Travel route -- a single undo or redo step.</summary>
    private const string CommandSource = "Command";

    /// <summary>Travel route -- a jump to a chosen position.</summary>
    private const string TimelineSource = "Timeline";

    /// <summary>Which door opened the window -- matches <see cref="HistoryDoor"/>'s own names.</summary>
    private const string ChevronDoor = "Chevron";

    /// <summary>
    /// Like ChevronDoor, these strings are the reported Door values, so renaming one changes what
    /// telemetry receives.
    /// </summary>
    private const string PaletteDoor = "Palette";
    private const string MenuDoor = "Menu";

    private readonly StateStore _stateStore;
    private readonly ITelemetryService _telemetryService;

    // Disposed in Dispose().
    private readonly Subject<TimelineMove> _travels = new();

    private readonly CompositeDisposable _subscriptions = new();

    private readonly ObservableAsPropertyHelper<bool> _hasHistory;
    private readonly ObservableAsPropertyHelper<string> _undoToolTip;
    private readonly ObservableAsPropertyHelper<string> _redoToolTip;
    private readonly ObservableAsPropertyHelper<string> _undoChevronToolTip;
    private readonly ObservableAsPropertyHelper<string> _redoChevronToolTip;

    /// <summary>Set by whichever door is about to open the window; reset to
    /// <see cref="HistoryDoor.Chevron"/> once read.</summary>
    private HistoryDoor _doorForNextOpen;

    /// <summary>
    /// SetDropdownOpen keeps at most one of these two flags true once it returns.
    /// </summary>
    private bool _isUndoDropdownOpen;
    private bool _isRedoDropdownOpen;

    public EditHistoryToolbarViewModel(StateStore stateStore, ITelemetryService telemetryService)
    {
        _stateStore = stateStore;
        _telemetryService = telemetryService;

        // ReactiveUI expressions, not string literals: a property rename or a member move
        // now breaks compilation instead of silently going quiet at runtime.
        _hasHistory = stateStore.Timeline.Select(EditHistoryProjection.HasHistory)
            .ToProperty(this, vm => vm.HasHistory);
        _undoToolTip = stateStore.Timeline.Select(EditHistoryProjection.UndoToolTip)
            .ToProperty(this, vm => vm.UndoToolTip);
        _redoToolTip = stateStore.Timeline.Select(EditHistoryProjection.RedoToolTip)
            .ToProperty(this, vm => vm.RedoToolTip);
        _undoChevronToolTip = stateStore.Timeline.Select(EditHistoryProjection.UndoChevronToolTip)
            .ToProperty(this, vm => vm.UndoChevronToolTip);
        _redoChevronToolTip = stateStore.Timeline.Select(EditHistoryProjection.RedoChevronToolTip)
            .ToProperty(this, vm => vm.RedoChevronToolTip);

        // This reads CurrentTimeline at each call, so the window gets rows for the timeline as it
        // is when it asks, not a copy taken here.
        RowsProvider = () => EditHistoryProjection.Rows(_stateStore.CurrentTimeline);

        // Both commands go through StepHistory, so a single step is published on Travels and
        // tracked with Source "Command".
        UndoCommand = ReactiveCommand.Create(() => StepHistory(_stateStore.Undo, HistoryRoute.Command), _stateStore.CanUndo);
        RedoCommand = ReactiveCommand.Create(() => StepHistory(_stateStore.Redo, HistoryRoute.Command), _stateStore.CanRedo);

        // Travels the whole distance in one push -- unlike Undo/Redo, which walk one edit
        // per activation.
        JumpToCommand = ReactiveCommand.Create<int>(position => StepHistory(
            () => _stateStore.JumpTo(position), HistoryRoute.Timeline));

        // Enabled only while the timeline holds any edit.
        OpenEditHistoryCommand = ReactiveCommand.Create<HistoryDoor>(OpenThroughDoor, this.WhenAnyValue(vm => vm.HasHistory));

        // One place every command above gets error telemetry.
        _subscriptions.SubscribeCommandErrors(UndoCommand, RedoCommand, JumpToCommand, OpenEditHistoryCommand);
    }

    /// <summary>False exactly when the timeline holds no edit -- see
    /// <see cref="EditHistoryProjection.HasHistory"/>.</summary>
    public bool HasHistory => _hasHistory.Value;

    /// <summary>The undo button's tool tip, following the timeline -- see
    /// <see cref="EditHistoryProjection.UndoToolTip"/>.</summary>
    public string UndoToolTip => _undoToolTip.Value;

    /// <inheritdoc cref="UndoToolTip"/>
    public string RedoToolTip => _redoToolTip.Value;

    /// <summary>The chevrons' tool tips -- see
    /// <see cref="EditHistoryProjection.UndoChevronToolTip"/>.</summary>
    public string UndoChevronToolTip => _undoChevronToolTip.Value;

    /// <inheritdoc cref="UndoChevronToolTip"/>
    public string RedoChevronToolTip => _redoChevronToolTip.Value;

    /// <summary>The window's row view of the current timeline -- see
    /// <see cref="EditHistoryProjection.Rows"/>.</summary>
    public Func<IReadOnlyList<EditHistoryRow>> RowsProvider { get; }

    /// <summary>Steps one edit back -- see <see cref="StateStore.Undo"/>.</summary>
    public ReactiveCommand<Unit, Unit> UndoCommand { get; }

    public ReactiveCommand<Unit, Unit> RedoCommand { get; }

    /// <summary>Whether the Undo chevron's flyout is open; opening it closes the other one.</summary>
    public bool IsUndoDropdownOpen
    {
        get => _isUndoDropdownOpen;
        set => SetDropdownOpen(ref _isUndoDropdownOpen, value, nameof(IsUndoDropdownOpen),
            closeTheOtherChevron: () => IsRedoDropdownOpen = false);
    }

    /// <inheritdoc cref="IsUndoDropdownOpen"/>
    public bool IsRedoDropdownOpen
    {
        get => _isRedoDropdownOpen;
        set => SetDropdownOpen(ref _isRedoDropdownOpen, value, nameof(IsRedoDropdownOpen),
            closeTheOtherChevron: () => IsUndoDropdownOpen = false);
    }

    /// <summary>Opens the edit history through the given door, so the open can be reported
    /// with where it came from. Disabled while nothing has happened yet -- see
    /// <see cref="OpenThroughDoor"/>.</summary>
    public ReactiveCommand<HistoryDoor, Unit> OpenEditHistoryCommand { get; }

    /// <summary>Raised once per undo, redo or jump, with the timeline before and after it.
    /// See <see cref="TimelineMove"/>.</summary>
    public IObservable<TimelineMove> Travels => _travels;

    /// <summary>Travels to a given position -- see <see cref="StateStore.JumpTo"/>.</summary>
    public ReactiveCommand<int, Unit> JumpToCommand { get; }

    /// <summary>
    /// _travels goes last. OnNext on a disposed Subject throws, so nothing may travel after this.
    /// </summary>
    public void Dispose()
    {
        _hasHistory.Dispose();
        _undoToolTip.Dispose();
        _redoToolTip.Dispose();
        _undoChevronToolTip.Dispose();
        _redoChevronToolTip.Dispose();
        UndoCommand.Dispose();
        RedoCommand.Dispose();
        JumpToCommand.Dispose();
        OpenEditHistoryCommand.Dispose();
        _subscriptions.Dispose();
        _travels.Dispose();
    }

    /// <summary>One travel: captures the timeline before it, runs it, publishes the resulting
    /// <see cref="TimelineMove"/> and reports it to telemetry.</summary>
    private void StepHistory(Action travel, HistoryRoute route)
    {
        // This is captured before the travel runs. Reading it afterwards would make before and
        // after the same timeline and hide the move.
        var before = _stateStore.CurrentTimeline;
        travel();
        var move = new TimelineMove(before, _stateStore.CurrentTimeline);
        _travels.OnNext(move);
        TrackTravel(move, route);
    }

    /// <summary>Reports the travel's direction, route and rows crossed. Tracked only where a
    /// travel actually happened.</summary>
    private void TrackTravel(TimelineMove move, HistoryRoute route)
    {
        // When the move carries no Travel, no event is sent.
        if (move.Travel is not { } travel)
        {
            return;
        }

        // Jumps reuse these names, so a jump backward is reported as Command.Undo with Source
        // "Timeline". A new TravelDirection needs an arm here, or the switch throws
        // SwitchExpressionException.
        var eventName = travel.Direction switch
        {
            TravelDirection.Undo => "Command.Undo",
            TravelDirection.Redo => "Command.Redo",
        };

        var source = route switch
        {
            HistoryRoute.Command => CommandSource,
            HistoryRoute.Timeline => TimelineSource,
        };

        // Steps carries travel.Rows, the number of rows the move crossed.
        Track(eventName, source, travel.Rows);
    }

    /// <summary>Opens the Undo flyout through the given door; does nothing while either
    /// flyout is already open.</summary>
    private void OpenThroughDoor(HistoryDoor door)
    {
        // Returning before the door is stored keeps this door from leaking into the next plain
        // chevron open.
        if (IsUndoDropdownOpen || IsRedoDropdownOpen)
        {
            return;
        }

        // Ordered before the flag: setting IsUndoDropdownOpen reads the door within that
        // one synchronous call.
        _doorForNextOpen = door;

        // This setter runs SetDropdownOpen, which reads the door, resets it and tracks the open.
        IsUndoDropdownOpen = true;
    }

    /// <summary>Shared by both chevrons: on open, closes the other chevron and reports the
    /// open with its door.</summary>
    private void SetDropdownOpen(ref bool field, bool value, string propertyName, Action closeTheOtherChevron)
    {
        // A repeated set leaves the stored door in place and sends no second open event.
        if (field == value)
        {
            return;
        }

        // The door is read and reset on every real change, closes included, so one door serves at
        // most one transition. The local copy matters because closeTheOtherChevron re-enters this
        // method for the other flag and can reset the field again.
        var door = _doorForNextOpen;
        _doorForNextOpen = HistoryDoor.Chevron;

        this.RaiseAndSetIfChanged(ref field, value, propertyName);

        // Closing a flyout sends no event.
        if (!value)
        {
            return;
        }

        // This re-enters SetDropdownOpen with false for the other flag, which returns before
        // tracking, so only this open is reported.
        closeTheOtherChevron();
        TrackOpened(door);
    }

    /// <summary>
    /// Every HistoryDoor value needs an arm below. An unlisted one throws SwitchExpressionException
    /// out of the setter that just opened the flyout.
    /// </summary>
    private void TrackOpened(HistoryDoor door)
    {
        _telemetryService.TrackEvent("EditHistory.Opened", new Dictionary<string, string>
        {
            ["Door"] = door switch
            {
                HistoryDoor.Chevron => ChevronDoor,
                HistoryDoor.Palette => PaletteDoor,
                HistoryDoor.Menu => MenuDoor,
            },
        });
    }

    private void Track(string eventName, string source, int steps) =>
        _telemetryService.TrackEvent(eventName, new Dictionary<string, string>
        {
            ["Source"] = source,
            ["Steps"] = steps.ToString(),
        });
}
