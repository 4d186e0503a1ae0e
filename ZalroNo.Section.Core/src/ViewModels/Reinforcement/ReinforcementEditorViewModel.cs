using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.Projections;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Helpers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Mediates UI intents for reinforcement bars, turning them into bar positions
/// that respect the specified cover before dispatching them to the state store.
/// </summary>
public partial class ReinforcementEditorViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;

    [Reactive]
    private EditorPanelMode _currentMode;

    [Reactive]
    private double _sectionWidth;

    [Reactive]
    private double _sectionHeight;

    private readonly CompositeDisposable _subscriptions = new();

    [Reactive]
    private double _selectedDiameter = 16d;

    [Reactive]
    private ImmutableList<ReinforcementBarState> _bars = [];

    public ReinforcementEditorViewModel(StateStore stateStore, ICoverAdequacyService coverAdequacyService)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;

        // Collapse the section size and bar list onto a single emission per state change.
        _stateStore.State
            .Select(s => (s.Geometry.OverallWidth, s.Geometry.OverallHeight, s.Reinforcement.Bars))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(tuple =>
            {
                // DistinctUntilChanged compares the tuple item by item. The immutable bar list
                // counts as changed only when a different list instance arrives, so the store
                // should replace the list rather than mutate it in place.
                SectionWidth = tuple.OverallWidth;
                SectionHeight = tuple.OverallHeight;
                Bars = tuple.Bars;
            })
            .DisposeWith(_subscriptions);

        // This replaces the 16 mm field initializer with the store's default diameter. Editing
        // starts from the configured value.
        SelectedDiameter = stateStore.CurrentState.Reinforcement.DefaultDiameter;
    }

    /// <summary>
    /// Maps a Y coordinate to its containing face region (top half vs bottom half of the
    /// slab) via <see cref="SlabReinforcementLayerProjection.FaceRegionOf"/>.
    /// </summary>
    public SlabFaceRegion GetComputedLayer(double y) => SlabReinforcementLayerProjection.FaceRegionOf(
            y, SectionHeight);

    // =====================================================================
    // INTENT METHODS
    // All geometric computations run on continuous doubles; coordinates
    // passed to PlaceBar() are expected in mm.
    // State is mutated exclusively via the EditDescriptors.* vocabulary.
    // =====================================================================

    /// <summary>
    /// LINEAR ARRAY: Generates a row of bars in the selected layer with equal spacing
    /// across the section width, respecting the specified cover.
    /// </summary>
    /// <param name="layer">Target face region for the row (top half or bottom half of the slab).</param>
    public void AddRow(SlabFaceRegion layer)
    {
        var state = _stateStore.CurrentState;
        // Cover depends on bar diameter, so it is resolved again on every call instead of being
        // cached.
        var cover = SpecifiedLongitudinalBarCoverMm(state, SelectedDiameter);
        var halfDia = SelectedDiameter / 2.0;

        // Top row vs bottom row: for TopHalf the cover is measured from the top face,
        // for BottomHalf from the bottom face.
        var y = layer == SlabFaceRegion.Top
            ? cover + halfDia
            : SectionHeight - cover - halfDia;

        // A count of 4 gives 3 gaps, and the divisor can never be zero while count stays above 1.
        const int count = 4; // default vector count — driven afterwards by the matriz dialog.
        // Gaps span the width minus cover on both sides minus one diameter, because the outer bar
        // centres sit half a diameter inside the cover. For example, width 300, cover 30 and
        // diameter 16 give (300 − 60 − 16) / 3 ≈ 74.67. The centres then run from 38 to 262, which
        // is 300 − 30 − 8.
        var spacing = (SectionWidth - 2 * cover - SelectedDiameter) / (count - 1);

        // First the raw centres are built. Seating through BarSeat happens afterwards for the
        // whole row in one call.
        var rowSeats = Enumerable.Range(0, count)
            .Select(i => (x: cover + halfDia + (i * spacing), y: y,
                          diameter: SelectedDiameter))
            .ToList();

        // InTheBendsOf gives back the seated positions for the entire row at once.
        var newBars = BarSeat.InTheBendsOf(state, [.. rowSeats])
            .Select(b => ReinforcementBarState.Create(b.Item1, b.Item2, SelectedDiameter))
            .ToList();
        _stateStore.DispatchImmediate(
            EditDescriptors.AddEditorRow(SlabFaceRegions.DisplayName(layer)),
            s => s with { Reinforcement = s.Reinforcement.AddBars(newBars) });
    }

    /// <summary>
    /// CORNER ARRAY: Generates the corner coordinates from
    /// <see cref="SmartBarPositionSuggester.Corners"/>, seats each one with
    /// <see cref="BarSeat.InTheBendOf"/> and wraps it in a <see cref="ReinforcementBarState"/>
    /// via <see cref="ReinforcementBarState.Create"/>.
    /// </summary>
    public void AddCorners()
    {
        var state = _stateStore.CurrentState;
        var barDiameter = SelectedDiameter;
        var cover = SpecifiedLongitudinalBarCoverMm(state, barDiameter);
        var corners = SmartBarPositionSuggester.Corners(state.Geometry, barDiameter, cover)
            .Select(c => BarSeat.InTheBendOf(state, c.X, c.Y, barDiameter))
            .Select(c => ReinforcementBarState.Create(c.X, c.Y, barDiameter))
            .ToList();
        // With no corner positions, nothing is dispatched, so no empty edit is recorded.
        if (corners.Count == 0) return;

        _stateStore.DispatchImmediate(
            EditDescriptors.AddEditorCornerBars(),
            s => s with { Reinforcement = s.Reinforcement.AddBars(corners) });
    }

    /// <summary>
    /// FREEHAND PLACEMENT — places one bar at the given section-space position (mm).
    /// Rejects positions that fall outside <c>[20, W-20] × [20, H-20]</c> so the bar
    /// never floats past the section's outer dimension.
    /// </summary>
    public void PlaceBar(double sectionX, double sectionY)
    {
        const double margin = 20.0;
        // The bounds are inclusive at exactly 20 mm from each edge. The check uses only this fixed
        // margin, not cover or bar diameter, and no seating is applied.
        if (sectionX < margin || sectionX > SectionWidth - margin
         || sectionY < margin || sectionY > SectionHeight - margin)
            return;

        var bar = ReinforcementBarState.Create(sectionX, sectionY, SelectedDiameter);
        _stateStore.DispatchImmediate(
            EditDescriptors.PlaceEditorBar(),
            s => s with { Reinforcement = s.Reinforcement.AddBar(bar) });
    }

    /// <summary>
    /// MASS DELETION: Clears all bars in the targeted face region (top half or bottom half of
    /// the slab).
    /// </summary>
    /// <param name="layer">Face region whose bars will be removed (<see cref="SlabFaceRegion.TopHalf"/> or <see cref="SlabFaceRegion.BottomHalf"/>).</param>
    public void ClearLayer(SlabFaceRegion layer)
    {
        // The ids come from the Bars property, which mirrors the last store emission seen on the
        // main thread. The reducer then removes those ids one at a time from the state it
        // receives.
        var toRemove = Bars.Where(b => GetComputedLayer(b.Y) == layer)
                           .Select(b => b.Id)
                           .ToList();

        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveEditorLayerBars(SlabFaceRegions.DisplayName(layer)),
            s =>
            {
                var reinforcement = s.Reinforcement;
                foreach (var id in toRemove)
                {
                    reinforcement = reinforcement.RemoveBar(id);
                }
                return s with { Reinforcement = reinforcement };
            });
    }

    /// <summary>
    /// SINGLE BAR INCREMENT (+ Barra): Adds one bar of the specified diameter to the targeted
    /// layer at its appropriate height, positioned at horizontal center. Complements AddRow
    /// (which generates multiple bars) and PlaceBar (which requires manual mouse click).
    /// </summary>
    /// <param name="layer">Target face region for the new bar (top half or bottom half of the slab).</param>
    /// <param name="diameter">Bar diameter in mm.</param>
    public void AddOneBar(SlabFaceRegion layer, double diameter)
    {
        var state = _stateStore.CurrentState;
        var cover = SpecifiedLongitudinalBarCoverMm(state, diameter);
        var halfDia = diameter / 2.0;

        var y = layer == SlabFaceRegion.Top
            ? cover + halfDia
            : SectionHeight - cover - halfDia;

        // The bar goes at mid-width at the same cover-based height as AddRow. It is created
        // directly, without BarSeat seating.
        var bar = ReinforcementBarState.Create(SectionWidth / 2.0, y, diameter);
        _stateStore.DispatchImmediate(
            EditDescriptors.AddEditorBar(SlabFaceRegions.DisplayName(layer)),
            s => s with { Reinforcement = s.Reinforcement.AddBar(bar) });
    }

    /// <summary>
    /// SINGLE BAR DECREMENT (– Barra): Removes the first bar matching the specified layer and
    /// diameter. Complements ClearLayer (which removes all bars in a layer regardless of
    /// diameter) with surgical deletion.
    /// </summary>
    /// <param name="layer">Target face region whose first matching bar should be removed (top or bottom).</param>
    /// <param name="diameter">Bar diameter in mm to match against.</param>
    public void RemoveOneBar(SlabFaceRegion layer, double diameter)
    {
        // Diameters are doubles, so they match within 0.1 mm rather than by exact equality. When
        // several bars qualify, the one earliest in list order is removed.
        var bar = Bars.FirstOrDefault(b => GetComputedLayer(b.Y) == layer
                                        && Math.Abs(b.Diameter - diameter) < 0.1);
        if (bar is null) return;

        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveEditorBar(SlabFaceRegions.DisplayName(layer)),
            s => s with { Reinforcement = s.Reinforcement.RemoveBar(bar.Id) });
    }

    /// <summary>
    /// GLOBAL RESET: Removes every reinforcement bar from the current editor.
    /// </summary>
    public void ClearAllBars()
    {
        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveAllBars(),
            s => s with { Reinforcement = s.Reinforcement.ClearBars() });
    }

    /// <summary>Resolves the specified longitudinal bar cover through the cover adequacy service.</summary>
    private double SpecifiedLongitudinalBarCoverMm(ApplicationState state, double barDiameter_mm)
        => _coverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(state, barDiameter_mm);

    /// <summary>
    /// This ends the store subscription, so no further emissions update the properties.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();

}
