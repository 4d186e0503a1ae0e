using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using FluentValidation.Results;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
///     Stated corners of a nested opening, one row each. The stored ring repeats the
///     first point at its end.
/// </summary>
public sealed partial class CoordinateTableViewModel : ReactiveObject, IDisposable
{
    public const int NoPoint = -1;
    private static readonly OutlineDraftValidator Validator = new();
    private readonly IStatedGeometry _geometry;
    private readonly CompositeDisposable _subscriptions = [];
    private readonly ObservableCollection<OutlineVertexRowViewModel> _rows = [];
    private StatedRingSlot _slot;
    private ValueTuple<EditDescriptor, DispatchMode>? _undispatched;

    [Reactive] private bool _isShown;
    [Reactive] private OutlineVertexRowViewModel _selectedRow;

    /// <summary>
    ///     Which drawn point the selected row's corner is, so that the picture can mark
    ///     it; <see cref="NoPoint"/> when no row is selected or its corner is not drawn.
    /// </summary>
    [Reactive] private int _selectedPointIndex = NoPoint;
    [Reactive] private string _refusal;

    /// <summary>
    /// These YZ headers only stand until the constructor applies the source's current convention.
    /// </summary>
    [Reactive] private string _horizontalColumn =
        StatedBoundaryCopy.CoordinateColumn(DisplayAxes.For(CoordinateConvention.YZ).Horizontal);

    [Reactive] private string _verticalColumn =
        StatedBoundaryCopy.CoordinateColumn(DisplayAxes.For(CoordinateConvention.YZ).Vertical);

    public ReadOnlyObservableCollection<OutlineVertexRowViewModel> Rows { get; }
    public ReactiveCommand<Unit, Unit> AddPointCommand { get; }
    public ReactiveCommand<Unit, Unit> RemovePointCommand { get; }
    public ReactiveCommand<int, Unit> SelectPointCommand { get; }

    public CoordinateTableViewModel(
        IStatedGeometry geometry,
        StatedRingSlot slot,
        ICoordinateConventionSource conventions,
        IScheduler scheduler = null)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(slot);
        ArgumentNullException.ThrowIfNull(conventions);
        _geometry = geometry;
        _slot = slot;
        Rows = new ReadOnlyObservableCollection<OutlineVertexRowViewModel>(_rows);

        // Geometry may publish from a background thread; _rows is read by UI bindings,
        // and ObservableCollection raises notifications that must run on the UI thread.
        IScheduler observed = scheduler ?? RxSchedulers.MainThreadScheduler;
        _geometry.Geometry
            .ObserveOn(observed)
            .Subscribe(Resync)
            .DisposeWith(_subscriptions);
        // WhenAnyValue emits the current value on subscribing, so SelectedPointIndex is set from
        // the start.
        this.WhenAnyValue(x => x.SelectedRow)
            .Subscribe(_ => NoteSelectedPoint())
            .DisposeWith(_subscriptions);

        AddPointCommand = ReactiveCommand.Create(AddPoint);
        SelectPointCommand = ReactiveCommand.Create<int>(SelectPoint);
        // The command is disabled with no row selected; RemovePoint still checks, since the
        // selection can change before it runs.
        RemovePointCommand = ReactiveCommand.Create(RemovePoint,
            this.WhenAnyValue(x => x.SelectedRow).Select(row => row != null));
        _subscriptions.SubscribeCommandErrors(
            new IHandleObservableErrors[] { AddPointCommand, RemovePointCommand, SelectPointCommand });

        // Applied before subscribing so the headers match the current convention even if no change
        // is ever published.
        ApplyConvention(conventions.Current);
        conventions.ConventionChanged
            .ObserveOn(observed)
            .Subscribe(ApplyConvention)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    ///     Rebinds the table to another slot and reads its rows from the current geometry;
    ///     a gesture given here is held as an immediate one.
    /// </summary>
    internal void Begin(StatedRingSlot slot, EditDescriptor gesture = null)
    {
        ArgumentNullException.ThrowIfNull(slot);
        _slot = slot;
        _rows.Clear();
        SelectedRow = null;
        Refusal = null;
        _undispatched = gesture is null ? null : (gesture, DispatchMode.Immediate);
        Resync(_geometry.Current);
    }

    private void SelectPoint(int index)
    {
        // An index outside the drawn points clears the selection.
        List<Point> points = DrawnPoints;
        if (index < 0 || index >= points.Count)
        {
            SelectedRow = null;
            return;
        }

        Point point = points[index];
        // With no matching row the selection is cleared; a blank row never matches.
        SelectedRow = _rows.FirstOrDefault(row => IsAt(point, row.Corner));
    }

    /// <summary>
    ///     Called when a row's coordinates change; commits the move as a throttled edit.
    ///     Collection shape changes use Immediate mode.
    /// </summary>
    internal void RowStated(OutlineVertexRowViewModel row) =>
        Commit(_slot.MovePoint(row.Number), DispatchMode.Throttled);

    private void ApplyConvention(CoordinateConvention convention)
    {
        DisplayAxes axes = DisplayAxes.For(convention);
        HorizontalColumn = StatedBoundaryCopy.CoordinateColumn(axes.Horizontal);
        VerticalColumn = StatedBoundaryCopy.CoordinateColumn(axes.Vertical);
    }

    // A new blank row goes in after the selected one, or at the end when none is selected.
    private void AddPoint()
    {
        // A hidden table has no slot in the drawing to add to.
        if (!IsShown)
        {
            return;
        }

        int index = SelectedRow is { } selected ? _rows.IndexOf(selected) + 1 : _rows.Count;
        // The number is provisional; Renumber sets it and shifts the rows below.
        _rows.Insert(index, new OutlineVertexRowViewModel(this, index + 1, new OutlineCorner(null, null)));
        Renumber();
        SelectedRow = _rows[index];
        // The rows already show the new shape, so the gesture goes out at once, or is held while
        // the rows make no ring.
        Commit(_slot.AddPoint(), DispatchMode.Immediate);
    }

    /// <summary>
    ///     The selection moves to the row that took the removed row's place, the last
    ///     one when the removed row was the last.
    /// </summary>
    private void RemovePoint()
    {
        if (SelectedRow is not { } selected)
        {
            return;
        }

        int index = _rows.IndexOf(selected);
        if (index < 0)
        {
            return;                                  // Vanished between clicking and acting.
        }

        // Taken before Renumber rewrites Number; the slot removes the point by its old number.
        int point = selected.Number;
        _rows.RemoveAt(index);
        Renumber();
        SelectedRow = _rows.Count == 0 ? null : _rows[Math.Min(index, _rows.Count - 1)];
        Commit(_slot.RemovePoint(point), DispatchMode.Immediate);
    }

    /// <summary>
    ///     Validates the rows and, when they form a ring that nests in the section,
    ///     restates the geometry with it; otherwise the gesture is held back. Field
    ///     edits are throttled; structure changes are immediate.
    /// </summary>
    private void Commit(EditDescriptor descriptor, DispatchMode mode)
    {
        // A held gesture goes out with this one, in the stronger of the two modes.
        (EditDescriptor descriptor, DispatchMode mode) gesture = _undispatched is { } held
            ? (held.Item1, Stronger(held.Item2, mode))
            : (descriptor, mode);

        // Captured so the restate callback, which may run later, writes to this commit's slot even
        // if Begin rebinds _slot first.
        StatedRingSlot slot = _slot;
        var draft = OutlineDraft.Of(_rows.Select(row => row.Corner));
        ValidationResult validation = Validator.Validate(draft);
        // Only the first validation error is shown; a nesting refusal below replaces it.
        Refusal = validation.IsValid ? null : validation.Errors[0].ErrorMessage;

        // A draft with no ring, or a document that is not an outline, holds the gesture back.
        if (draft.Ring is not { } ring || _geometry.Current is not VoidedOutlineGeometryState state)
        {
            Stall(gesture);
            return;
        }

        VoidNestingRefusal nested = slot.Nesting(state, ring);
        if (nested != VoidNestingRefusal.None)
        {
            Refusal = slot.WhyItDoesNotNest(nested);
            Stall(gesture);
            return;
        }

        // Cleared before the early return, so a held gesture is not carried on when the rows
        // already match the state.
        _undispatched = null;
        NoteSelectedPoint();
        ImmutableArray<double> coordinates = ring.ToFlatMillimeters();
        if (slot.StoredIn(state) is { } existing &&
            existing.ToFlatMillimeters().SequenceEqual(coordinates))
        {
            return;                                  // Rows already carry the state.
        }

        // The state may have changed by the time this runs; a state that is no longer an outline
        // passes through unchanged.
        _geometry.Restate(gesture.descriptor, gesture.mode, current =>
            current is VoidedOutlineGeometryState inside ? slot.Restated(inside, ring) : current);
    }

    /// <summary>
    ///     Holds a gesture that could not be dispatched, so the next commit carries it;
    ///     nothing here touches the drawing.
    /// </summary>
    private void Stall(ValueTuple<EditDescriptor, DispatchMode> gesture)
    {
        _undispatched = gesture;
        NoteSelectedPoint();
    }

    /// <summary>
    /// Immediate wins: Throttled with Immediate gives Immediate.
    /// </summary>
    private static DispatchMode Stronger(DispatchMode a, DispatchMode b) =>
        a == DispatchMode.Immediate || b == DispatchMode.Immediate
            ? DispatchMode.Immediate : DispatchMode.Throttled;

    /// <summary>
    ///     Rebuilds the rows from the geometry's stated state and notes what the selected
    ///     corner is, whether the edit came from the table itself or from anywhere else.
    /// </summary>
    private void Resync(GeometryState geometry)
    {
        // A slot gone from the drawing drops the held gesture too, so it cannot go out with a
        // later commit.
        if (geometry is not VoidedOutlineGeometryState state || !_slot.ExistsIn(state))
        {
            _rows.Clear();
            SelectedRow = null;
            Refusal = null;                          // A slot that has left the drawing has nothing to refuse.
            _undispatched = null;
            IsShown = false;
            return;
        }

        IsShown = true;
        BoundaryRing stored = _slot.StoredIn(state);
        if (stored is null)
        {
            return;                                  // The outline has not been published yet.
        }

        if (RowsAlreadyState(stored))
        {
            return;                                  // Our own edit came back; the table already carries it.
        }

        var draft = OutlineDraft.From(stored);
        // Kept by position, since rows are restated in place; a selection beyond the trimmed count
        // is cleared below.
        int selected = SelectedRow is null ? -1 : _rows.IndexOf(SelectedRow);
        // Surplus rows go from the end so the rows that remain keep their objects.
        while (_rows.Count > draft.Corners.Length)
        {
            _rows.RemoveAt(_rows.Count - 1);
        }

        for (int i = 0; i < draft.Corners.Length; i++)
        {
            if (i < _rows.Count)
            {
                _rows[i].Restate(draft.Corners[i]);  // Bindings hold this live row; rebuilding
                                                     // it would leave them reading the old object's properties.
            }
            else
            {
                _rows.Add(new OutlineVertexRowViewModel(this, i + 1, draft.Corners[i]));
            }
        }

        Renumber();
        _undispatched = null;                        // The state has found this ring, so no gesture is held.
        Refusal = null;                              // A fresh draft has nothing to refuse.

        SelectedRow = selected >= 0 && selected < _rows.Count ? _rows[selected] : null;
        NoteSelectedPoint();                         // The corner may have moved under the selection.
    }

    private void NoteSelectedPoint()
    {
        OutlineVertexRowViewModel row = SelectedRow;
        // FindIndex gives -1 when no drawn point matches, the same as NoPoint.
        SelectedPointIndex = row is null
            ? NoPoint
            : DrawnPoints.FindIndex(point => IsAt(point, row.Corner));
    }

    /// <summary>
    ///     The stored ring's points without the closing repeat of the first; empty when
    ///     nothing is stored for this slot.
    /// </summary>
    private List<Point> DrawnPoints =>
        _geometry.Current is VoidedOutlineGeometryState state && _slot.StoredIn(state) is { } stored
            ? stored.Points.SkipLast(1).ToList()
            : [];

    /// <summary>
    ///     True when the table's rows say exactly what the stored ring says already, which
    ///     is the echo of a commit that came from the table itself; the rows then keep
    ///     their stated text. Compared on flat millimetres.
    /// </summary>
    private bool RowsAlreadyState(BoundaryRing stored)
    {
        // Rows that make no ring never count as the echo, so the stored ring replaces them.
        BoundaryRing rows = OutlineDraft.Of(_rows.Select(row => row.Corner)).Ring;
        return rows is not null && rows.ToFlatMillimeters().SequenceEqual(stored.ToFlatMillimeters());
    }

    /// <summary>
    ///     Whether a drawn point is the corner the row stands for, within
    ///     <see cref="SamePoint_mm"/> on each axis; a blank corner matches no point.
    /// </summary>
    private static bool IsAt(Point point, OutlineCorner corner) =>
        corner.IsStated &&
        Math.Abs(point.X.Millimeters - corner.X_mm.Value) < SamePoint_mm &&
        Math.Abs(point.Y.Millimeters - corner.Y_mm.Value) < SamePoint_mm;

    /// <summary>
    /// Absorbs rounding from converting millimetres to Length and back; a corner this close to a
    /// drawn point on both axes counts as that point.
    /// </summary>
    private const double SamePoint_mm = 1e-9;

    private void Renumber()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            _rows[i].Number = i + 1;
        }
    }

    public void Dispose()
    {
        // Subscriptions go first so no late geometry or convention push reaches the table while
        // its commands are disposed.
        _subscriptions.Dispose();
        AddPointCommand.Dispose();
        RemovePointCommand.Dispose();
        SelectPointCommand.Dispose();
    }
}
