/*
 * Keeps the section drawing's bar overlays and its inline edit menu in step with the reinforcement
 * selection held in the StateStore. ReinforcementSelectionUi streams, the hovered-bar property and
 * the validity provider's problem stream are all observed on the main-thread scheduler, and each
 * one drives a recompute of an overlay collection or of the menu. SetHitRegions supplies the
 * geometry that hit testing, highlights and menu placement read. Menu edits are written to the
 * menu record first and then dispatched to the store, and the menu is rolled back if the dispatch
 * returns false. Dispose ends every subscription created in the constructor.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

public sealed partial class BarInteractionViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions;
    private readonly StateStore _stateStore;
    private readonly IReinforcementValidityProvider _reinforcementValidityProvider;
    /// <summary>
    /// Starts empty and is replaced wholesale by SetHitRegions; hit testing, both highlight
    /// overlays and the inline menu all read it.
    /// </summary>
    private IReadOnlyList<BarHitRegion> _barHitRegions;
    /// <summary>
    /// Null means the menu is closed. Change it only through SetInlineMenu, or the derived Inline*
    /// properties will not notify their bindings.
    /// </summary>
    private ZalroNo.Section.Core.Visualization.InlineMenuState.Open? _inlineMenu;

    public ObservableCollection<HighlightedBarVisual> HighlightedBars { get; }
    public ObservableCollection<HighlightedBarVisual> HoveredBars { get; }
    public ObservableCollection<OutOfBoundsPieceVisual> OutOfBoundsPieces { get; }

    /// <summary>
    /// Setting this fires the WhenAnyValue subscription in the constructor, which rebuilds
    /// HoveredBars.
    /// </summary>
    [Reactive]
    private Guid? _hoveredBarId;

    [Reactive]
    private int _selectedBarCount;

    public BarInteractionViewModel(
        StateStore stateStore,
        IReinforcementValidityProvider reinforcementValidityProvider)
    {
        _subscriptions = new CompositeDisposable();
        _barHitRegions = System.Array.Empty<BarHitRegion>();
        HighlightedBars = [];
        HoveredBars = [];
        OutOfBoundsPieces = [];
        _stateStore = stateStore;
        _reinforcementValidityProvider = reinforcementValidityProvider;

        // Track the selection size and recompute the
        // highlight overlay on each selection change.
        ReinforcementSelectionUi.Stream(_stateStore)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ids => { SelectedBarCount = ids.Count; })
            .DisposeWith(_subscriptions);

        // Skip(1) drops the stream's first value for this subscription only, so no highlight
        // recompute runs for it; the count and menu subscriptions still handle that value.
        ReinforcementSelectionUi.Stream(_stateStore)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RecomputeSelectionHighlight())
            .DisposeWith(_subscriptions);

        ReinforcementSelectionUi.Stream(_stateStore)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => UpdateInlineMenuFromSelection())
            .DisposeWith(_subscriptions);

        // WhenAnyValue emits the current value on subscription, so the hover overlay is computed
        // once during construction.
        this.WhenAnyValue(x => x.HoveredBarId)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RecomputeHoverHighlight())
            .DisposeWith(_subscriptions);

        // Recompute the out-of-bounds overlay on every validity transition.
        reinforcementValidityProvider.Problems
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RecomputeOutOfBounds())
            .DisposeWith(_subscriptions);

        // The command source-generated from RemoveSelectedBars has its errors subscribed here, and
        // that subscription joins the others so that Dispose ends it.
        _subscriptions.SubscribeCommandErrors(RemoveSelectedBarsCommand);
    }

    /// <summary>
    /// Everything that reads hit regions is refreshed here. The out-of-bounds overlay is not,
    /// because it uses the validity provider's disks.
    /// </summary>
    public void SetHitRegions(IReadOnlyList<BarHitRegion> regions)
    {
        _barHitRegions = regions;
        RecomputeSelectionHighlight();
        RecomputeHoverHighlight();
        UpdateInlineMenuFromSelection();
    }

    /// <summary>
    /// Hit-test section coordinates (mm) against the bar hit regions.
    /// Returns the id of the hit bar, or null if none.
    /// </summary>
    public Guid? HitTestBar(double xMm, double yMm) =>
        SectionInteractionModel.HitTestBar(_barHitRegions, xMm, yMm);

    /// <summary>
    /// A null id clears the selection, and a non-null id replaces it with a one-element set.
    /// </summary>
    public void SelectBar(Guid? barId) =>
        ReinforcementSelectionUi.Set(_stateStore, barId is { } id ? ImmutableHashSet.Create(id) : ImmutableHashSet<Guid>.Empty);

    public void ToggleBarSelection(Guid barId)
    {
        var current = ReinforcementSelectionUi.Get(_stateStore);
        // The immutable set returns a new set from Remove or Add, and Set then stores that new
        // set.
        var next = current.Contains(barId) ? current.Remove(barId) : current.Add(barId);
        ReinforcementSelectionUi.Set(_stateStore, next);
    }

    public void ClearBarSelection() =>
        ReinforcementSelectionUi.Set(_stateStore, ImmutableHashSet<Guid>.Empty);

    /// <summary>
    /// Longitudinal bar diameters (mm) offered in the inline menu's
    /// <c>Ø</c> field.
    /// </summary>
    public ImmutableArray<double> DiameterOffers =>
        ZalroNo.Section.Core.Projections.BarDiameterChoices.LongitudinalOffers_mm;

    /// <summary>
    /// Free-text diameter field shown in the inline-edit menu. The
    /// text is fed to <see cref="ZalroNo.Section.Core.Projections.BarDiameterChoices.TryParse"/>.
    /// On a recognised value, <see cref="InlineMenuDiameter"/> is set to the
    /// parsed diameter. On unrecognised input, the binding falls back to the
    /// current readout.
    /// </summary>
    public string DiameterText
    {
        // When the selected bars have different diameters, the field is shown empty rather than
        // showing one bar's value.
        get => IsInlineDiameterMixed
            ? ""
            : DisplayFormat.AsBarDiameter(InlineMenuDiameter, null);
        set
        {
            // When parsing fails, raising PropertyChanged makes the binding read the getter again,
            // which restores the current readout in place of the bad text.
            if (BarDiameterChoices.TryParse(value, out double resolved))
                InlineMenuDiameter = resolved;
            else
                this.RaisePropertyChanged(nameof(DiameterText));
        }
    }

    public ZalroNo.Section.Core.Visualization.InlineMenuState.Open? InlineMenu => _inlineMenu;
    public bool IsInlineMenuOpen => _inlineMenu is not null;
    public bool IsInlineSingleSelection => _inlineMenu?.IsSingleSelection == true;
    public bool IsInlineDiameterMixed => _inlineMenu?.IsDiameterMixed == true;
    private const string NoSelectionRemoveLabel = "Remove bar";
    /// <summary>
    /// The singular label is the fallback used when the menu is closed.
    /// </summary>
    public string InlineRemoveLabel => _inlineMenu?.RemoveLabel ?? NoSelectionRemoveLabel;
    public double InlineMenuAnchorX => _inlineMenu?.AnchorX ?? 0;
    public double InlineMenuAnchorY => _inlineMenu?.AnchorY ?? 0;

    public double InlineMenuDiameter
    {
        get => _inlineMenu?.Diameter ?? 0;
        set
        {
            var menu = _inlineMenu;
            // Edits are ignored when no menu is open, when the diameter is unchanged, or when it
            // is zero or negative.
            if (menu is null || value == menu.Diameter || value <= 0) return;
            var updated = menu with { Diameter = value };
            SetInlineMenu(updated);
            // The menu is updated optimistically before the commit. For example, going from 16 to
            // 20 shows 20 at once; if the dispatch returns false, the original record with 16 is
            // restored and every notification fires again.
            if (!CommitInlineMenuDiameter(value))
                SetInlineMenu(menu);
        }
    }

    public double InlineMenuY
    {
        get => _inlineMenu?.Y ?? 0;
        set
        {
            var menu = _inlineMenu;
            // Position edits need a single selection whose menu knows both Y and Z.
            if (menu?.IsSingleSelection != true || menu.Y is not { } old || menu.Z is not { } oldZ || value == old) return;
            var updated = menu with { Y = value };
            SetInlineMenu(updated);
            // Y and Z are committed together, and the axis that was not edited keeps its old
            // value.
            if (!CommitInlineMenuPosition(value, oldZ))
                SetInlineMenu(menu);
        }
    }

    public double InlineMenuZ
    {
        get => _inlineMenu?.Z ?? 0;
        set
        {
            var menu = _inlineMenu;
            if (menu?.IsSingleSelection != true || menu.Y is not { } oldY || menu.Z is not { } old || value == old) return;
            var updated = menu with { Z = value };
            SetInlineMenu(updated);
            if (!CommitInlineMenuPosition(oldY, value))
                SetInlineMenu(menu);
        }
    }

    [ReactiveCommand]
    private void RemoveSelectedBars()
    {
        var selected = ReinforcementSelectionUi.Get(_stateStore);
        // Nothing is dispatched when the selection is empty.
        if (selected.Count == 0) return;

        // A single removed bar selects the singular edit descriptor. Only bars whose id is in the
        // selection are removed.
        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveSelectedBarsFromDrawing(selected.Count == 1),
            s => s with { Reinforcement = s.Reinforcement.EditBars(selected, bars => bars.RemoveAll(b => selected.Contains(b.Id))) });
        // Clearing the selection makes the selection stream recompute the highlights and the menu.
        ReinforcementSelectionUi.Set(_stateStore, ImmutableHashSet<Guid>.Empty);
    }

    /// <summary>
    /// Bring <paramref name="collection"/> in line with <paramref name="target"/>:
    /// drop entries whose id is absent, mutate the bounding-box properties of
    /// entries whose id is present, and append new visuals for ids that have
    /// no existing entry. Existing entries are reused, so the ItemsControl's
    /// containers for them are kept rather than torn down.
    /// </summary>
    private static void ReconcilePositioned<TVisual>(
        ObservableCollection<TVisual> collection,
        IReadOnlyList<PositionedCircle> target,
        Func<Guid, double, double, double, TVisual> create)
        where TVisual : IPositionedVisual
    {
        // When the target is empty this stays null, so the loop below removes every entry.
        var targetIds = target.Count == 0 ? null : target.Select(t => t.Id).ToHashSet();
        // The loop walks backwards so that RemoveAt does not shift indices that are still to be
        // visited.
        for (int i = collection.Count - 1; i >= 0; i--)
        {
            if (targetIds is not null && targetIds.Contains(collection[i].Id)) continue;
            collection.RemoveAt(i);
        }

        if (target.Count == 0) return;

        // The dictionary is built after the removals, so it holds only ids that are still in the
        // target.
        var existing = collection.ToDictionary(v => v.Id);
        foreach (var t in target)
        {
            if (existing.TryGetValue(t.Id, out var v))
            {
                // Only values that differ are assigned, so unchanged properties do not go through
                // their setters.
                if (v.Left != t.Left) v.Left = t.Left;
                if (v.Top != t.Top) v.Top = t.Top;
                if (v.Diameter != t.Diameter) v.Diameter = t.Diameter;
            }
            else
            {
                // New visuals are appended at the end, so the collection order can differ from the
                // target order.
                collection.Add(create(t.Id, t.Left, t.Top, t.Diameter));
            }
        }
    }

    private void RecomputeSelectionHighlight()
    {
        var target = SectionInteractionModel.SelectionHighlights(
            ReinforcementSelectionUi.Get(_stateStore), _barHitRegions);
        ReconcilePositioned(HighlightedBars, target,
            static (id, left, top, diameter) => new HighlightedBarVisual(id, left, top, diameter));
    }

    private void RecomputeHoverHighlight()
    {
        var target = SectionInteractionModel.HoverHighlight(
            HoveredBarId, _barHitRegions);
        ReconcilePositioned(HoveredBars, target,
            static (id, left, top, diameter) => new HighlightedBarVisual(id, left, top, diameter));
    }

    private void RecomputeOutOfBounds()
    {
        // Only Outside problems feed the out-of-bounds overlay.
        var outsideIds = System.Linq.Enumerable
            .OfType<GeometryProblem.Outside>(_reinforcementValidityProvider.Current)
            .Select(p => p.PieceId)
            .ToHashSet();

        // With no Outside problems the overlay is cleared directly, and the interaction model is
        // not called.
        if (outsideIds.Count == 0) { OutOfBoundsPieces.Clear(); return; }
        var target = SectionInteractionModel.OutOfBoundsPieces(
            outsideIds, _reinforcementValidityProvider.Disks);
        ReconcilePositioned(OutOfBoundsPieces, target,
            static (id, left, top, diameter) => new OutOfBoundsPieceVisual(id, left, top, diameter));
    }

    private void UpdateInlineMenuFromSelection()
    {
        var menu = SectionInteractionModel.InlineMenu(ReinforcementSelectionUi.Get(_stateStore), _barHitRegions);
        // Any menu state other than Open becomes null, which closes the menu.
        SetInlineMenu(menu as ZalroNo.Section.Core.Visualization.InlineMenuState.Open);
    }

    private void SetInlineMenu(ZalroNo.Section.Core.Visualization.InlineMenuState.Open? menu)
    {
        // Open supports with-expressions, so == compares field values, and a recomputed menu that
        // equals the current one raises nothing.
        if (_inlineMenu == menu) return;
        _inlineMenu = menu;
        // Every property derived from the menu is raised, including DiameterText, so bound fields
        // re-read after each change or rollback.
        this.RaisePropertyChanged(nameof(InlineMenu));
        this.RaisePropertyChanged(nameof(InlineMenuAnchorX));
        this.RaisePropertyChanged(nameof(InlineMenuAnchorY));
        this.RaisePropertyChanged(nameof(IsInlineMenuOpen));
        this.RaisePropertyChanged(nameof(IsInlineSingleSelection));
        this.RaisePropertyChanged(nameof(IsInlineDiameterMixed));
        this.RaisePropertyChanged(nameof(InlineRemoveLabel));
        this.RaisePropertyChanged(nameof(InlineMenuDiameter));
        this.RaisePropertyChanged(nameof(DiameterText));
        this.RaisePropertyChanged(nameof(InlineMenuY));
        this.RaisePropertyChanged(nameof(InlineMenuZ));
    }

    private bool CommitInlineMenuDiameter(double diameter)
    {
        // Returning true means there is nothing to roll back. A non-positive diameter or an empty
        // selection therefore keeps the menu's edit.
        if (diameter <= 0) return true;
        var selected = ReinforcementSelectionUi.Get(_stateStore);
        if (selected.Count == 0) return true;
        // The dispatch result is returned as it is, and false makes the setter restore the
        // previous menu. Every selected bar gets the new diameter.
        return _stateStore.DispatchImmediate(
            EditDescriptors.EditSelectedBarDiameter(),
            s => s with { Reinforcement = s.Reinforcement.EditBars(selected, bars =>
                bars.Select(b => selected.Contains(b.Id) ? b with { Diameter = diameter } : b).ToImmutableList()) });
    }

    private bool CommitInlineMenuPosition(double y, double z)
    {
        var selected = ReinforcementSelectionUi.Get(_stateStore);
        // Any selection that is not exactly one bar returns true, so the menu keeps its edit even
        // though the store is untouched.
        if (selected.Count != 1) return true;
        var id = selected.First();
        var bar = _stateStore.CurrentState.Reinforcement.Bars.FirstOrDefault(b => b.Id == id);
        // If the selected id has no bar in the current state, the method also returns true.
        if (bar is null) return true;
        // The menu's Y maps to the bar's X and the menu's Z maps to the bar's Y. For example, a
        // menu with Y=120 and Z=40 moves the bar to X=120, Y=40.
        var updated = bar with { X = y, Y = z };
        return _stateStore.DispatchImmediate(EditDescriptors.MoveSelectedBar(), s => s with { Reinforcement = s.Reinforcement.UpdateBar(updated) });
    }

    public void Dispose() => _subscriptions.Dispose();
}
