using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// The slab-tendon layer editing logic: per-layer cover/depth/diameter/initial-stress/area/spacing
/// edits, each validated before it is applied.
/// </summary>
internal sealed class SlabPrestressLayerEditsViewModel : IDisposable
{
    private const double OverlapTolerance_mm = 1e-6;

    private readonly StateStore _stateStore;
    private readonly ICoordinateConventionSource _conventionSource;
    private readonly EditableProjectedRowsBinder<SlabPrestressLayer, SlabPrestressLayerViewModel> _binder;
    private readonly Func<double> _sectionHeight;

    /// <summary>
    /// A layer edit was rejected; the rejection names the layer, the field and the reason.
    /// </summary>
    public IObservable<SlabLayerOverlapRejection> PlacementRejected => _placementRejected.AsObservable();
    /// <summary>
    /// A plain Subject: only observers subscribed at the moment of a rejection receive it.
    /// </summary>
    private readonly Subject<SlabLayerOverlapRejection> _placementRejected = new();

    public SlabPrestressLayerEditsViewModel(
        StateStore stateStore,
        ICoordinateConventionSource conventionSource,
        EditableProjectedRowsBinder<SlabPrestressLayer, SlabPrestressLayerViewModel> binder,
        Func<double> sectionHeight)
    {
        _stateStore = stateStore;
        _conventionSource = conventionSource;
        _binder = binder;
        _sectionHeight = sectionHeight;
    }

    /// <summary>The layer's initial (jacking) stress edit.</summary>
    internal void EditLayerInitialStress(Guid id, double stress_MPa)
    {
        if (stress_MPa <= 0)
        {
            Reject(id, "InitialStress", "The initial stress must be greater than zero");
            return;
        }

        // A change smaller than 1e-9 keeps the existing layer instance.
        _binder.UpdateRow(EditDescriptors.EditSlabStrandInitialStress(), id,
            layer => Math.Abs(layer.InitialStress_MPa - stress_MPa) < 1e-9 ? layer : layer with { InitialStress_MPa = stress_MPa });
    }

    internal void EditLayerArea(Guid id, double area)
    {
        if (area <= 0)
        {
            Reject(id, "StrandArea", "The strand area must be greater than zero");
            return;
        }

        _binder.UpdateRow(EditDescriptors.EditSlabStrandArea(), id,
            layer => Math.Abs(layer.A_p_strand_mm2 - area) < 1e-9 ? layer : layer with { A_p_strand_mm2 = area });
    }

    /// <summary>
    /// Edit the strand diameter. The new diameter is checked against the
    /// layer's spacing and then through the placement gate.
    /// </summary>
    internal void EditLayerDiameter(Guid id, double diameter)
    {
        if (diameter <= 0)
        {
            Reject(id, "Diameter", "The strand diameter must be greater than zero");
            return;
        }

        // The clear gap between adjacent strands (spacing − diameter) must stay at least 2 mm.
        var conflict = SlabPrestressViewModel.LayersOf(_stateStore.CurrentState.Prestressing)
            .FirstOrDefault(l => l.Id == id);
        // Example: spacing 15 mm with diameter 13.5 mm leaves 1.5 mm and is rejected. The 1e-6
        // slack lets a gap of exactly 2 mm pass despite rounding. A layer not in the state skips
        // this check.
        if (conflict != null
            && conflict.Spacing_mm - diameter < PlacementEnvironment.MinimumClearance_mm - OverlapTolerance_mm)
        {
            Reject(id, "Diameter", ReinforcementValidationStrings.SlabStrandSpacingBelowClearance);
            return;
        }

        EditLayerGuardingPlacement(EditDescriptors.EditSlabStrandDiameter(), id, "Diameter",
            layer => Math.Abs(layer.Diameter_mm - diameter) < 1e-9
                ? layer
                : SlabLayerCover.WithDiameter(layer, diameter, _stateStore.CurrentState.Prestressing.System, _sectionHeight()));
    }

    internal void EditLayerSpacing(Guid id, double spacing)
    {
        if (spacing <= 0)
        {
            Reject(id, "Spacing", "The strand spacing must be greater than zero");
            return;
        }

        // The clear gap between adjacent strands (spacing − diameter) must stay at least 2 mm.
        var conflict = SlabPrestressViewModel.LayersOf(_stateStore.CurrentState.Prestressing).FirstOrDefault(l => l.Id == id);
        // Checked against the layer's diameter as currently stored. A layer not found skips this
        // check but still meets the count ceiling.
        if (conflict != null && spacing - conflict.Diameter_mm < PlacementEnvironment.MinimumClearance_mm - OverlapTolerance_mm)
        {
            Reject(id, "Spacing", ReinforcementValidationStrings.SlabStrandSpacingBelowClearance);
            return;
        }

        // A spacing that would give more representative strands than the ceiling is refused.
        double sectionWidth = _stateStore.CurrentState.Geometry.OverallWidth;
        // The ceiling uses the overall width at the time of the edit.
        if (SlabRepresentativeBars.ExceedsCeiling(spacing, sectionWidth))
        {
            Reject(id, "Spacing", ReinforcementValidationStrings.SlabStrandCountAboveCeiling(
                SlabRepresentativeBars.CountFor(spacing, sectionWidth)));
            return;
        }

        _binder.UpdateRow(EditDescriptors.EditSlabStrandSpacing(), id,
            layer => Math.Abs(layer.Spacing_mm - spacing) < 1e-9 ? layer : layer with { Spacing_mm = spacing });
    }

    internal void EditLayerDepth(Guid id, double depth)
    {
        EditLayerGuardingPlacement(EditDescriptors.EditSlabStrandLayerDepth(), id, "Depth",
            layer => Math.Abs(layer.Depth_Y_mm - depth) < 1e-9 ? layer : SlabLayerCover.WithDepth(layer, depth));
    }

    internal void EditLayerCover(Guid id, double cover)
    {
        EditLayerGuardingPlacement(EditDescriptors.EditSlabStrandLayerCover(), id, "Cover",
            layer =>
            {
                // Cover is turned into a depth using the system's footprint diameter. The result
                // is compared by depth, so a cover that maps to the same depth keeps the layer.
                double diameter = SlabLayerCover.Footprint(_stateStore.CurrentState.Prestressing.System, layer).Item1;
                var next = SlabLayerCover.WithCover(layer, cover, diameter, _sectionHeight());
                return Math.Abs(next.Depth_Y_mm - layer.Depth_Y_mm) < 1e-9 ? layer : next;
            });
    }

    /// <summary>
    /// The placement gate shared by the layer edits: a change that would leave
    /// the layer outside the section, within 2 mm of its edge, or too close to
    /// another layer or rebar is rejected instead of being applied. A missing
    /// id is ignored.
    /// </summary>
    private void EditLayerGuardingPlacement(EditDescriptor edit, Guid id, string editedField, Func<SlabPrestressLayer, SlabPrestressLayer> transform)
    {
        var state = _stateStore.CurrentState;
        var layers = SlabPrestressViewModel.LayersOf(state.Prestressing);
        int index = layers.FindIndex(l => l.Id == id);
        if (index < 0)
        {
            return;
        }

        // The transform runs here only to test the candidate. UpdateRow is given the transform
        // again, not the candidate.
        var candidate = transform(layers[index]);
        var (candidateDiameter, surface) = ReinforcementOccupancy.StrandFootprint(state.Prestressing.System, candidate.Diameter_mm);

        // Reject a placement that would drive the strand outside the section or
        // within 2 mm of its edge — even when it wouldn't overlap another layer.
        var section = SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon;
        // Without a render outline, containment is not checked; clearance to other layers still
        // is.
        if (section != null)
        {
            // The disk sits at mid-width, so only depth and diameter are tested against the
            // outline.
            var candidateDisk = new OccupancyDisk(id, state.Geometry.OverallWidth / 2, candidate.Depth_Y_mm, candidateDiameter, surface);
            // The zero-margin test runs first. A strand that crosses the outline reports
            // "outside"; one inside but within 2 mm of an edge reports no cover.
            var message = !ReinforcementPlacementValidator.IsContained(candidateDisk, section, 0) ? "Would be outside the section"
                : !ReinforcementPlacementValidator.IsContained(candidateDisk, section, 2) ? ReinforcementValidationStrings.PlacementWouldHaveNoCover
                : null;
            if (message != null)
            {
                Reject(id, editedField, message);
                return;
            }
        }

        var candidatePiece = SlabLayerCover.PieceOf(candidate, state.Prestressing.System);

        // Obstacles come from the other tendon layers and the slab rebar layers.
        var obstacles = SlabLayerCover.Obstacles(candidatePiece, layers, state.SlabReinforcement.Layers, state.Prestressing.System);
        var conflict = SlabLayerPlacement.ClearanceConflict(
            SlabLayerPlacement.DiskAt(id, candidate.Depth_Y_mm, candidateDiameter),
            obstacles);

        if (conflict.HasValue)
        {
            // The conflicting depth is reported in the current coordinate convention.
            Reject(id, editedField, ReinforcementValidationStrings.SlabLayerTooClose(_conventionSource.Current, conflict.Value.Y_mm));
            return;
        }

        _binder.UpdateRow(edit, id, transform);
    }

    private void Reject(Guid id, string editedField, string message)
    {
        // Flags the row's field as rejected and publishes the rejection.
        _binder.Items.FirstOrDefault(r => r.Id == id)?.NotifyEditRejected(editedField);
        _placementRejected.OnNext(new SlabLayerOverlapRejection(id, editedField, message));
    }

    /// <summary>
    /// Tendon force per metre from a set of slab layers:
    /// Σ Ap per metre × stress / 1000 over the layers that have a loss report.
    /// </summary>
    internal static double PerMetreForce_kN(
        IReadOnlyList<SlabPrestressLayer> layers,
        PrestressArtifacts? artifacts,
        Func<PrestressLossReport, UnitsNet.Pressure> stressOf)
    {
        // With no prestress artifacts the force is zero.
        if (artifacts is null)
        {
            return 0;
        }

        // ToDictionary throws if two loss chains share a tendon id. Layers without a chain add
        // nothing. Example: 500 mm²/m × 1200 MPa / 1000 = 600 kN/m, since mm² × MPa gives N.
        var chains = artifacts.TendonLosses.ToDictionary(c => c.TendonId, c => c.Losses);
        return layers.Sum(layer =>
            chains.TryGetValue(layer.Id, out var losses)
                ? layer.ApPerMetre_mm2 * stressOf(losses).Megapascals / 1000
                : 0);
    }

    public void Dispose() => _placementRejected.Dispose();
}
