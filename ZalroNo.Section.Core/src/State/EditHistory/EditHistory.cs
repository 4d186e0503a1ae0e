/*
 * Keeps undo and redo stacks of whole pre-edit states and publishes whether undo or redo is
 * possible, plus a Timeline snapshot. Throttled changes with the same edit name merge into one
 * open burst. The burst closes after 300 ms of quiet, on a differently named edit, on a scope, or
 * on a save. A scope collects its changes into one entry, pushed only if the state differs when
 * the scope ends. Callers pass the state they leave to StepBack, StepForward or Jump, apply the
 * state returned, then call RepublishAfterLanding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading;
using ReactiveUI;

namespace ZalroNo.Section.Core.State.EditHistory;

public sealed class EditHistory<TState> where TState : class
{
  /// <summary>
  /// Past 100 entries the oldest entries are dropped, which raises OldestReachablePosition.
  /// </summary>
  private const int MaxUndoStackSize = 100;
  private static readonly TimeSpan UndoCommitDelay = TimeSpan.FromMilliseconds(300);
  private readonly Stack<UndoEntry<TState>> _undoStack = new();
  private readonly Stack<UndoEntry<TState>> _redoStack = new();
  private readonly BehaviorSubject<bool> _canUndo = new(false);
  private readonly BehaviorSubject<bool> _canRedo = new(false);
  private readonly BehaviorSubject<Timeline> _timeline;
  private readonly Func<TState> _currentState;
  private readonly IScheduler _scheduler;
  private readonly Action<string, string>? _logEdit;
  private readonly Action? _onHistoryChanged;

  /// <summary>
  /// True while the top undo entry still absorbs throttled changes of the same edit name.
  /// </summary>
  private bool _burstIsOpen;
  private IDisposable? _burstTimer;

  /// <summary>
  /// Counts edits since the origin, so it can exceed the undo count once old entries are trimmed.
  /// </summary>
  private int _currentPosition;
  private SessionOrigin _origin;
  /// <summary>
  /// Position at the last save, null when nothing is saved or the saved point is no longer
  /// reachable.
  /// </summary>
  private int? _savePosition;

  /// <summary>
  /// Nesting depth of BeginScope; while it is above zero, registered changes are only counted.
  /// </summary>
  private int _coalescingDepth;
  private TState? _coalescingPreState;
  private EditDescriptor? _coalescingDescriptor;
  private int _coalescingChangeCount;

  public object SyncRoot { get; } = new();

  public EditHistory(
    SessionOrigin origin,
    Func<TState> currentState,
    IScheduler? scheduler = null,
    Action<string, string>? logEdit = null,
    Action? onHistoryChanged = null)
  {
    _origin = origin;
    _currentState = currentState;
    _scheduler = scheduler ?? RxSchedulers.MainThreadScheduler;
    _logEdit = logEdit;
    _onHistoryChanged = onHistoryChanged;
    _timeline = new BehaviorSubject<Timeline>(BuildTimeline());
  }

  public bool InScope => _coalescingDepth > 0;

  public bool HasUndo => _undoStack.Count > 0;

  public bool HasRedo => _redoStack.Count > 0;

  public IObservable<bool> CanUndo => _canUndo.AsObservable();

  public IObservable<bool> CanRedo => _canRedo.AsObservable();

  public IObservable<Timeline> Timeline => _timeline.AsObservable();

  public Timeline CurrentTimeline => _timeline.Value;

  public SessionOrigin Origin => _origin;

  private int OldestReachablePosition => _currentPosition - _undoStack.Count;

  public void RegisterThrottledChange(TState preState, EditDescriptor edit)
  {
    if (_coalescingDepth > 0) { _coalescingChangeCount++; return; }

    if (_burstIsOpen)
    {
      // A throttled change with another edit name ends the current burst and opens its own entry.
      var open = _undoStack.Peek();
      if (open.Edit.Name != edit.Name)
        CloseOpenBurst();
    }

    if (!_burstIsOpen)
    {
      _burstIsOpen = true;
      // Only a burst's first change stores a pre-state, so undo returns to the state before the
      // whole burst.
      PushUndoStack(new UndoEntry<TState>(preState, edit, edit.ChangeCount));
      ClearRedoStack();
      PublishTimeline();
    }
    else
    {
      var open = _undoStack.Peek();
      // Same name with a changed descriptor swaps the descriptor but keeps the burst's original
      // pre-state.
      if (open.Edit.Name == edit.Name && open.Edit != edit)
      {
        _undoStack.Pop();
        _undoStack.Push(open with { Edit = edit });
        PublishTimeline();
      }
    }

    // Each change restarts the timer, so a burst closes 300 ms after its last change.
    _burstTimer?.Dispose();
    _burstTimer = Observable.Timer(UndoCommitDelay, _scheduler)
      .Subscribe(_ => { CloseOpenBurst(); });
  }

  /// <summary>
  /// Gives the pre-state of the open burst this edit would join; outside a burst, inside a scope,
  /// or under another name it gives null.
  /// </summary>
  public TState? StartOfTheBurstJoinedBy(EditDescriptor edit) =>
    _burstIsOpen && _coalescingDepth == 0 && _undoStack.Peek().Edit.Name == edit.Name
      ? _undoStack.Peek().State
      : null;

  public void RegisterImmediateChange(TState preState, EditDescriptor edit)
  {
    if (_coalescingDepth > 0) { _coalescingChangeCount++; return; }
    PushUndoStack(new UndoEntry<TState>(preState, edit, edit.ChangeCount));
    ClearRedoStack();
    PublishTimeline();
  }

  public void CloseOpenBurst()
  {
    _burstIsOpen = false;
    _burstTimer?.Dispose();
    _burstTimer = null;
    _onHistoryChanged?.Invoke();
  }

  public IDisposable BeginScope(EditDescriptor descriptor)
  {
    // Only the outermost scope snapshots the state and descriptor; nested scopes just deepen the
    // count.
    if (_coalescingDepth == 0)
    {
      CloseOpenBurst();
      _coalescingPreState = _currentState();
      _coalescingDescriptor = descriptor;
      _coalescingChangeCount = 0;
    }
    _coalescingDepth++;
    // Each disposal ends one level, and EndScope ignores disposals once the depth is zero.
    return Disposable.Create(EndScope);
  }

  private void EndScope()
  {
    lock (SyncRoot)
    {
      if (_coalescingDepth == 0) return;
      _coalescingDepth--;
      if (_coalescingDepth > 0) return;

      _burstTimer?.Dispose();
      _burstTimer = null;
      _burstIsOpen = false;

      var startOfScope = _coalescingPreState;
      var descriptor = _coalescingDescriptor!;
      var changeCount = _coalescingChangeCount;
      _coalescingPreState = null;
      _coalescingDescriptor = null;
      _coalescingChangeCount = 0;

      // A scope that ends where it started adds nothing. The descriptor's own ChangeCount, when
      // set, overrides the counted changes.
      if (!Equals(startOfScope, _currentState()))
      {
        _logEdit?.Invoke(descriptor.Name, EditCause.UserEdit.ToString());
        PushUndoStack(new UndoEntry<TState>(startOfScope!, descriptor,
          descriptor.ChangeCount ?? changeCount));
        ClearRedoStack();
        PublishTimeline();
        _onHistoryChanged?.Invoke();
      }
    }
  }

  public TState StepBack(TState leaving)
  {
    // Pop throws on an empty stack, so HasUndo must be true first. The entry moved to redo holds
    // the leaving state, so redo returns to it. Neither step publishes; RepublishAfterLanding
    // does.
    var entry = _undoStack.Pop();
    _redoStack.Push(entry with { State = leaving });
    _currentPosition--;
    return entry.State;
  }

  public TState StepForward(TState leaving)
  {
    var entry = _redoStack.Pop();
    _undoStack.Push(entry with { State = leaving });
    _currentPosition++;
    return entry.State;
  }

  public (TState Landing, EditCause Cause)? Jump(int position, TState leaving)
  {
    CloseOpenBurst();
    // With position 5, 3 undo entries and 2 redo entries, reachable positions run from 2 to 7.
    var top = _currentPosition + _redoStack.Count;
    if (position < OldestReachablePosition || position > top)
      throw new ArgumentOutOfRangeException(
        nameof(position), position,
        $"The session holds positions {OldestReachablePosition} to {top}.");

    var delta = position - _currentPosition;
    // Jumping to the current position only closes the burst and returns null.
    if (delta == 0) return null;

    var cause = delta < 0 ? EditCause.Undo : EditCause.Redo;
    var state = leaving;
    // Stepping one entry at a time lets each entry on the way swap in the state being left.
    for (var step = 0; step < Math.Abs(delta); step++)
      state = delta < 0 ? StepBack(state) : StepForward(state);
    return (state, cause);
  }

  public void RepublishAfterLanding()
  {
    _canUndo.OnNext(_undoStack.Count > 0);
    _canRedo.OnNext(_redoStack.Count > 0);
    PublishTimeline();
  }

  public void MarkSaved()
  {
    CloseOpenBurst();
    _savePosition = _currentPosition;
    PublishTimeline();
  }

  public void Reset(SessionOrigin origin)
  {
    _burstTimer?.Dispose();
    _burstTimer = null;
    _burstIsOpen = false;
    _undoStack.Clear();
    _redoStack.Clear();
    _origin = origin;
    _currentPosition = 0;
    _savePosition = null;
    _canUndo.OnNext(false);
    _canRedo.OnNext(false);
    PublishTimeline();
  }

  private void PushUndoStack(UndoEntry<TState> entry)
  {
    // A save mark above the current position lies on the redo branch that this push clears, so the
    // mark is dropped.
    if (_savePosition is { } tracked && tracked > _currentPosition)
      _savePosition = null;

    _currentPosition++;
    _undoStack.Push(entry);

    // Stack enumerates top first, so re-pushing indices 99 down to 0 keeps the newest 100 entries
    // in order.
    if (_undoStack.Count > MaxUndoStackSize)
    {
      var trimmed = _undoStack.ToArray();
      _undoStack.Clear();
      for (var index = MaxUndoStackSize - 1; index >= 0; index--)
        _undoStack.Push(trimmed[index]);
    }

    // A save mark older than the oldest kept entry can no longer be reached, so it is cleared.
    if (_savePosition is { } t && t < OldestReachablePosition)
      _savePosition = null;
    _canUndo.OnNext(true);
  }

  private void ClearRedoStack()
  {
    _redoStack.Clear();
    _canRedo.OnNext(false);
  }

  private void PublishTimeline() => _timeline.OnNext(BuildTimeline());

  private Timeline BuildTimeline()
  {
    var undoImages = new List<(EditDescriptor, int?)>();
    undoImages.AddRange(_undoStack.Select(e => (e.Edit, e.ChangeCount)));

    var redoImages = new List<(EditDescriptor, int?)>();
    redoImages.AddRange(_redoStack.Select(e => (e.Edit, e.ChangeCount)));

    return ZalroNo.Section.Core.State.Timeline.Build(undoImages, redoImages, _currentPosition, _savePosition, _origin);
  }

  public void Dispose() => _burstTimer?.Dispose();
}

public readonly record struct UndoEntry<TState>(TState State, EditDescriptor Edit, int? ChangeCount)
  where TState : class;
