using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The window in which a section is drawn up by its numbers — its outline, and its
/// voids written one <i>under their number</i>.
/// </summary>
public sealed partial class StatedBoundaryViewModel : ReactiveObject, IDisposable
{
  /// <summary>The slot of the section's outline.</summary>
  private static readonly StatedRingSlot.Outline OutlineSlot = new();
  private readonly IStatedGeometry _geometry;
  private readonly CompositeDisposable _subscriptions = [];
  private readonly ObservableCollection<HoleRowViewModel> _holes = [];
  private HoleDraft? _beingStated;

  /// <summary>Whether a section is drawn, and so whether there is anything to state.</summary>
  [Reactive]
  private bool _isShown;

  /// <summary>The hole row the window is showing — there is only ever one.</summary>
  [Reactive]
  private HoleRowViewModel? _selectedHole;

  /// <summary>Whether the window is open.</summary>
  [Reactive]
  private bool _isWindowOpen;

  /// <summary>The section the rows follow; null while nothing is drawn.</summary>
  [Reactive]
  private GeometryState? _section;

  /// <summary>
  /// The index of the void being added while the state does not hold it yet.
  /// </summary>
  private int? Owed =>
    _beingStated is { } draft && draft.Index >= ((_geometry.Current as VoidedOutlineGeometryState)?.Voids.Count ?? 0)
      ? draft.Index
      : null;

  public CoordinateTableViewModel OutlineTable { get; }

  public CoordinateTableViewModel HoleTable { get; }

  public ReadOnlyObservableCollection<HoleRowViewModel> Holes { get; }

  /// <summary>
  /// "Add void": adds a row for a new void and begins stating its points in the hole
  /// table. While one is still being added, that one is selected instead.
  /// </summary>
  public ReactiveCommand<Unit, Unit> AddHoleCommand { get; }

  /// <summary>Removes the selected void; enabled only while a void is selected.</summary>
  public ReactiveCommand<Unit, Unit> RemoveHoleCommand { get; }

  /// <summary>Shows the window.</summary>
  public ReactiveCommand<Unit, Unit> OpenCommand { get; }

  /// <summary>Closes the window, leaving the section as it is.</summary>
  public ReactiveCommand<Unit, Unit> CloseCommand { get; }

  public StatedBoundaryViewModel(
    IStatedGeometry geometry,
    ICoordinateConventionSource conventions,
    IScheduler? scheduler = null)
  {
    ArgumentNullException.ThrowIfNull(geometry);
    ArgumentNullException.ThrowIfNull(conventions);

    _geometry = geometry;
    Holes = new ReadOnlyObservableCollection<HoleRowViewModel>(_holes);

    // Main thread by default.
    var mainThread = scheduler ?? RxSchedulers.MainThreadScheduler;

    OutlineTable = new(geometry, OutlineSlot, conventions, scheduler);
    HoleTable = new(geometry, new StatedRingSlot.Hole { Index = 0 }, conventions, scheduler);

    // Resync changes the rows and the selection, so it runs on mainThread.
    _subscriptions.Add(
      _geometry.Geometry
        .ObserveOn(mainThread)
        .Subscribe(Resync));

    // WhenAnyValue also emits the current value at once. Open(null) therefore runs here and points
    // HoleTable at the slot after the last void.
    _subscriptions.Add(
      this.WhenAnyValue(x => x.SelectedHole)
        .Subscribe(Open));

    OpenCommand = ReactiveCommand.Create(
      () => { IsWindowOpen = true; },
      this.WhenAnyValue(x => x.IsShown));
    CloseCommand = ReactiveCommand.Create(() => { IsWindowOpen = false; });

    AddHoleCommand = ReactiveCommand.Create(AddHole);
    RemoveHoleCommand = ReactiveCommand.Create(RemoveHole, this.WhenAnyValue(x => x.SelectedHole).Select(hole => hole is not null));

    _subscriptions.SubscribeCommandErrors(AddHoleCommand, RemoveHoleCommand, OpenCommand, CloseCommand);
  }

  private void AddHole()
  {
    if (_geometry.Current is not VoidedOutlineGeometryState outline)
    {
      return;
    }

    // Adding a second before the first is written reuses the one being added.
    if (Owed is { } ridden)
    {
      // This reuses the draft's row, which sits at the draft's index, so a second click never
      // queues a second void.
      SelectedHole = _holes[ridden];
      return;
    }

    // Row numbers are 1-based and the new void's index is Voids.Count. With two voids, the new one
    // has index 2 and is numbered 3.
    var number = outline.Voids.Count + 1;

    _beingStated = HoleDraft.QueuedIn(outline);
    // The row must exist before it is selected. Selecting it runs Open, which keeps it only
    // because Owed equals its index.
    _holes.Add(new(number, StatedBoundaryCopy.HoleHasNoPointsYet));

    SelectedHole = _holes[number - 1];

    // Open has already begun the plain slot; this begins it again with the add-hole descriptor.
    HoleTable.Begin(
      new StatedRingSlot.Hole { Index = number - 1 },
      EditDescriptors.AddHole(number));
  }

  private void RemoveHole()
  {
    if (SelectedHole is not { } hole || _geometry.Current is not VoidedOutlineGeometryState outline)
    {
      return;
    }

    var index = _holes.IndexOf(hole);

    // A row whose void is not in the state yet has nothing to take out of it.
    _beingStated = null;

    // An index past the state's voids is the draft row. The state has nothing to remove, so only
    // the rows are rebuilt.
    if (index < 0 || index >= outline.Voids.Count)
    {
      RestateHoles(outline);
      return;
    }

    _geometry.Restate(
      EditDescriptors.RemoveHole(hole.Number),
      DispatchMode.Immediate,
      state => state is VoidedOutlineGeometryState s && index < s.Voids.Count
        ? s with { Voids = s.Voids.RemoveAt(index) }
        : state);
  }

  private void Open(HoleRowViewModel? row)
  {
    if (Owed is { } ridden)
    {
      // Moving off the row being added drops it.
      if (row is null || _holes.IndexOf(row) != ridden)
      {
        _beingStated = null;
        // The row may already be gone, so the removal is guarded.
        if (ridden < _holes.Count)
        {
          _holes.RemoveAt(ridden);
        }
      }
    }

    HoleTable.Begin(SlotFor(row));
  }

  /// <summary>
  /// The section has changed: show it while an outline is drawn and restate its
  /// holes; otherwise clear everything and close the window.
  /// </summary>
  private void Resync(GeometryState geometry)
  {
    if (geometry is not VoidedOutlineGeometryState outline || !OutlineSlot.ExistsIn(outline))
    {
      IsShown = false;
      Section = null;
      IsWindowOpen = false;
      _beingStated = null;
      _holes.Clear();
      // This runs Open(null) with no draft, so no row is removed and HoleTable goes to slot 0.
      SelectedHole = null;
      return;
    }

    IsShown = true;
    Section = outline;
    RestateHoles(outline);
  }

  /// <summary>
  /// The rows the voids the state has ask for — one per element, renumbered to
  /// theirs — keeping the selection at its position.
  /// </summary>
  private void RestateHoles(VoidedOutlineGeometryState outline)
  {
    // A draft that is no longer the void being added is dropped.
    if (_beingStated is not { } draft || !draft.IsStillQueuedIn(outline))
    {
      _beingStated = null;
    }

    // The selection is kept by position, not by row. If row 3 is selected and only two rows
    // remain, row 2 is selected. Assigning it runs Open again.
    var selected = SelectedHole is null ? -1 : _holes.IndexOf(SelectedHole);
    SyncRows(outline, WantedRowCount(outline));

    SelectedHole = _holes.Count == 0 || selected < 0
      ? null
      : _holes[Math.Min(selected, _holes.Count - 1)];
  }

  /// <summary>One row per void of the state, and one more while a void is being added.</summary>
  private int WantedRowCount(VoidedOutlineGeometryState outline) =>
    outline.Voids.Count + (_beingStated is null ? 0 : 1);

  /// <summary>Brings the rows to the wanted count and restates each from the state's voids.</summary>
  private void SyncRows(VoidedOutlineGeometryState outline, int wanted)
  {
    while (_holes.Count > wanted)
    {
      // Rows are trimmed from the end, so the rows that remain keep their objects and are
      // renumbered in place.
      _holes.RemoveAt(_holes.Count - 1);
    }

    for (var i = 0; i < wanted; i++)
    {
      // A row past the state's voids is the one being added and shows the placeholder.
      var figure = i < outline.Voids.Count
        ? StatedBoundaryCopy.Describe(outline.Voids[i])
        : StatedBoundaryCopy.HoleHasNoPointsYet;

      if (i < _holes.Count)
      {
        _holes[i].Restate(i + 1, figure);
      }
      else
      {
        _holes.Add(new HoleRowViewModel(i + 1, figure));
      }
    }
  }

  /// <summary>
  /// The hole slot a row edits; with no row, the slot after the state's last void.
  /// </summary>
  private StatedRingSlot SlotFor(HoleRowViewModel? row)
  {
    var voids = (_geometry.Current as VoidedOutlineGeometryState)?.Voids;
    // With no row, the index is Voids.Count, where a new void would go, or 0 when there is no
    // voided outline.
    var index = row is null
      ? voids?.Count ?? 0
      : _holes.IndexOf(row);

    return new StatedRingSlot.Hole { Index = index };
  }

  public void Dispose()
  {
    _subscriptions.Dispose();
    OutlineTable.Dispose();
    HoleTable.Dispose();
    AddHoleCommand.Dispose();
    RemoveHoleCommand.Dispose();
  }

  /// <summary>
  /// The void being added: its index, the section it belongs to and the origin it
  /// was read in.
  /// </summary>
  private readonly record struct HoleDraft(
    int Index,
    SectionIdentity Section,
    ZalroNo.Section.Core.State.GeometryOrigin ReadFrom)
  {
    /// <summary>The draft a void added to this outline now would be.</summary>
    public static HoleDraft QueuedIn(VoidedOutlineGeometryState outline) =>
      new(
        Index: outline.Voids.Count,
        Section: SectionIdentity.Of(outline),
        ReadFrom: outline.Origin);

    /// <summary>
    /// Record equality compares index, section and origin. A change to the void count, the section
    /// or the origin makes the draft stale.
    /// </summary>
    public bool IsStillQueuedIn(VoidedOutlineGeometryState outline) => this == QueuedIn(outline);
  }
}
