/*
 * Turns the section's stored state into frozen WPF geometries and caption strings that the canvas
 * binds to. Each update method fills only its own slice of an empty `SectionRenderInput` (outline
 * and topping, beam bars, slab layers, strands and ducts, or the stirrup cage), builds it with
 * `SectionRenderer`, and freezes each converted `GeometryGroup` before assigning it. Bars and
 * strands each store their own bounds, and every change recomputes their union for the annotations
 * overlay. The compression-zone reveal reads `Viewport.ContentBounds`, which `UpdateVisualization`
 * sets, so the zone is drawn in the frame of the last section drawn.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.ViewModels.Visualization;
using System.Windows;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Telemetry;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Services;
using Microsoft.Extensions.Logging;
using ZalroNo.UI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System.Reactive;
namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// ViewModel for visualizing a cross-section
/// </summary>
public partial class SectionVisualizationViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// Lets the selected tab's fit contributor add its items to the builder; with no tab selected,
    /// nothing is added.
    /// </summary>
    private void ContributeActiveTabFitItems(Core.Visualization.SectionFitItems builder)
    {
        if (SelectedTab is { } activeTab)
            TabFitContributors.ForSectionPreview.For(activeTab).Contribute(builder, this);
    }

    /// <summary>
    /// Copies X, Y, Width and Height unchanged between the WPF `Rect` and the core `Rect2D`;
    /// neither direction rescales or moves the origin.
    /// </summary>
    private static Rect ToRect(Core.Visualization.Rect2D rect) => new(rect.X, rect.Y, rect.Width, rect.Height);
    private static Core.Visualization.Rect2D ToRect2D(Rect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    /// <summary>Set one force arrow's explicit label display position from a label drag.</summary>
    public void SetForceArrowLabelOverride(string id, Point2D position) =>
        _stateStore.UpdateUi(ui => ui with { ForceArrowLabelOverrides = ui.ForceArrowLabelOverrides.SetItem(id, position) });

    /// <summary>Restore a force arrow's label to its automatic anchored position.</summary>
    public void ClearForceArrowLabelOverride(string id) =>
        _stateStore.UpdateUi(ui => ui with { ForceArrowLabelOverrides = ui.ForceArrowLabelOverrides.Remove(id) });

    /// <summary>True when this arrow carries an explicit label-position override.</summary>
    public bool HasForceArrowLabelOverride(string id) => _stateStore.CurrentUiState.ForceArrowLabelOverrides.ContainsKey(id);

    /// <summary>Set one dimension's explicit label display position from a label drag.</summary>
    public void SetDimensionLabelOverride(string id, Point2D position) =>
        _stateStore.UpdateUi(ui => ui with { DimensionLabelOverrides = ui.DimensionLabelOverrides.SetItem(id, position) });

    /// <summary>Restore a dimension's label to its default position.</summary>
    public void ClearDimensionLabelOverride(string id) =>
        _stateStore.UpdateUi(ui => ui with { DimensionLabelOverrides = ui.DimensionLabelOverrides.Remove(id) });

    /// <summary>
    /// Passes the section-visualization content type and the current `SelectedTabIndex` to the
    /// pop-out service.
    /// </summary>
    [ReactiveCommand]
    private void PopOut() => _popoutWindowService.PopOut(PopoutContentType.SectionVisualization, SelectedTabIndex);

    /// <summary>
    /// Redraws the outline and topping from `geom` and sets the section size, the viewport's
    /// content frame, the info text and the annotation inputs; a null `geom` clears all of these
    /// instead.
    /// </summary>
    private void UpdateVisualization(CPGeom geom, bool isSlab)
    {
        // The `using` declaration disposes the timer when the method exits, so the timing also
        // covers the early return for null geometry.
        using var perf = PerformanceLogger.Time("SectionVis.UpdateVisualization");

        // No geometry: clear the canvas and reset the viewport.
        if (geom == null)
        {
            SectionPath = null;
            ToppingGeometry = null;
            ToppingMeshGeometry = null;
            ToppingBounds = Core.Visualization.Rect2D.Empty;
            SlabStripEdgeGeometry = null;
            SectionWidth = 0;
            SectionHeight = 0;
            SectionInfo = string.Empty;
            // The empty content bounds reset the viewport's margin frame, so no stale section size
            // is kept.
            Viewport.ContentBounds = Core.Visualization.Rect2D.Empty;
            // `Rect.Empty` serves as the no-section marker for `_currentBounds`.
            _currentBounds = Rect.Empty;
            return;
        }

        // `fitBounds` keeps the outline's own X and Y, but the viewport, topping and annotation
        // frames below use only its width and height from the origin.
        Core.Visualization.Rect2D contentBounds = SectionRenderInputFactory.BoundsOfRenderOutline(geom);
        Rect fitBounds = new(contentBounds.X, contentBounds.Y, contentBounds.Width, contentBounds.Height);
        _currentBounds = fitBounds;

        var outlineInput = SectionRenderInputFactory.OutlineFromRenderOutline(geom, isSlab);
        // The topping comes from the store's current geometry state, not from `geom`, so it
        // reflects the state at the time of the call.
        var topping = SectionRenderInputFactory.ToppingOf(_stateStore.CurrentState.Geometry);

        // Only the outline and the topping are set, so this model carries no bars, strands or
        // stirrups; those are drawn by the other update methods.
        var renderModel = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Outline = outlineInput,
            Topping = topping
        });

        SectionPath = SectionFigureGeometry.ToGeometry(renderModel.Outline);

        GeometryGroup toppingGeometry = SectionFigureGeometry.ToGeometry(renderModel.Topping);
        // Freezing makes the geometry immutable, so WPF can render it without change tracking; the
        // null-conditional keeps a null result from throwing.
        toppingGeometry?.Freeze();
        ToppingGeometry = toppingGeometry;
        GeometryGroup toppingMeshGeometry = SectionFigureGeometry.ToGeometry(renderModel.ToppingMesh);
        toppingMeshGeometry?.Freeze();
        ToppingMeshGeometry = toppingMeshGeometry;
        // A topping yields bounds computed from its thickness inside a frame from (0,0) of the
        // section's width and height; no topping gives empty bounds.
        ToppingBounds = topping is { Thickness: var thickness }
            ? SectionRenderer.ToppingBounds(new Core.Visualization.Rect2D(0, 0, fitBounds.Width, fitBounds.Height), thickness)
            : Core.Visualization.Rect2D.Empty;

        GeometryGroup slabStripEdgeGeometry = SectionFigureGeometry.ToGeometry(renderModel.SlabClipEdges);
        slabStripEdgeGeometry?.Freeze();
        SlabStripEdgeGeometry = slabStripEdgeGeometry;

        // For a 299.6 × 600 section the info line below reads "300 × 600 mm", because `F0` rounds
        // to whole millimetres.
        SectionWidth = fitBounds.Width;
        SectionHeight = fitBounds.Height;

        // Update viewport content bounds for margin calculations
        Viewport.ContentBounds = new Core.Visualization.Rect2D(0, 0, fitBounds.Width, fitBounds.Height);

        // Display the section dimensions (overall width × overall height)
        SectionInfo = $"{fitBounds.Width:F0} × {fitBounds.Height:F0} mm";

        // Update annotations overlay
        var centroid = geom.Centroid;
        // Only a polygon outline passes its holes to the annotations; any other outline passes an
        // empty list. The centroid is converted to plain millimetres.
        Annotations.SetSection(
            ToRect2D(fitBounds),
            new Point2D(centroid.X.Millimeters, centroid.Y.Millimeters),
            outlineInput is SectionOutlineInput.Polygon poly ? poly.Holes : []);
    }

    /// <summary>
    /// Compute and update the rebar visualization (circles at rebar positions)
    /// </summary>
    private void UpdateReinforcementVisualization(ReinforcementState reinforcement)
    {
        // The bar count is recorded with the timing.
        using var perf = PerformanceLogger.Time("SectionVis.UpdateReinforcement", $"bars={reinforcement.Bars.Count}");

        // Only the bars are set, so the model holds just the bar pieces.
        var renderModel = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Bars = SectionRenderInputFactory.ToRenderBars(reinforcement.Bars)
        });

        // The drawn-pieces overlay reads the same bounds the canvas draws.
        SetBarsBounds(SectionRenderer.DrawnPiecesBounds(renderModel));

        // Publish the drawn bar circles as label obstacles.
        _barLabelObstacles.OnNext(renderModel.PrimaryBars.Select(b => LabelObstacle.OfBar(b.Circle)).ToArray());

        // The bounds and label obstacles above are published before this check, so an empty bar
        // list still clears the old bars from the union and from the obstacle stream; the
        // geometry, caption and hit regions are then cleared.
        if (renderModel.PrimaryBars.Count == 0)
        {
            ReinforcementGeometry = null;
            ReinforcementInfo = string.Empty;
            BarInteraction.SetHitRegions([]);
            return;
        }

        GeometryGroup reinforcementGeometry = SectionFigureGeometry.ToGeometry(renderModel.PrimaryBars);
        reinforcementGeometry?.Freeze();
        ReinforcementGeometry = reinforcementGeometry;
        // One bar reads "1 bar" and four bars read "4 bars".
        ReinforcementInfo = $"{reinforcement.Bars.Count} bar{(reinforcement.Bars.Count == 1 ? "" : "s")}";

        // Hit-test rings for every bar with an Id, at the drawn circle's position and size.
        BarInteraction.SetHitRegions(renderModel.PrimaryBars
            .Where(b => b.Id.HasValue)
            .Select(b => new BarHitRegion(b.Id!.Value, b.Circle.Center.X, b.Circle.Center.Y, b.Circle.Diameter))
            .ToList());
    }

    /// <summary>
    /// Update visualization for slab reinforcement layers.
    /// Sibling of <see cref="UpdateReinforcementVisualization"/>.
    /// </summary>
    private void UpdateSlabReinforcementVisualization(SlabReinforcementState slab, double width)
    {
        // The slab layer count is recorded with the timing.
        using var perf = PerformanceLogger.Time("SectionVis.UpdateSlabReinforcement", $"layers={slab.Layers.Count}");

        // The outline has the given width and zero height; with a width of 1000 it is a 1000 × 0
        // rectangle, and the slab layers are the only pieces set.
        var renderModel = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Outline = new SectionOutlineInput.Rect(new Core.Visualization.Rect2D(0, 0, width, 0)), // width-only bounds hint
            SlabLayers = SectionRenderInputFactory.ToSlabRenderLayers(slab.Layers)
        });

        SetBarsBounds(SectionRenderer.DrawnPiecesBounds(renderModel));

        // Publish the drawn bars as label obstacles.
        _barLabelObstacles.OnNext(renderModel.PrimaryBars.Select(b => LabelObstacle.OfBar(b.Circle)).ToArray());

        // As in the beam case, the bounds and obstacles are already updated when no bars are
        // drawn.
        if (renderModel.PrimaryBars.Count == 0)
        {
            ReinforcementGeometry = null;
            ReinforcementInfo = string.Empty;
            BarInteraction.SetHitRegions([]);
            return;
        }

        GeometryGroup reinforcementGeometry = SectionFigureGeometry.ToGeometry(renderModel.PrimaryBars);
        reinforcementGeometry?.Freeze();
        ReinforcementGeometry = reinforcementGeometry;
        // The caption counts layers, not bars: two layers read "2 layers".
        ReinforcementInfo = $"{slab.Layers.Count} layer{(slab.Layers.Count == 1 ? "" : "s")}";

        // Slab bars carry no per-bar hit regions.
        BarInteraction.SetHitRegions([]);
    }

    /// <summary>
    /// Stores the bars' half and recomputes the union with the strand bounds, so bars and strands
    /// can update independently and the latest values of both always reach `DrawnPiecesBounds` and
    /// the annotations.
    /// </summary>
    private void SetBarsBounds(Core.Visualization.Rect2D bounds)
    {
        _barsBounds = bounds;
        DrawnPiecesBounds = _barsBounds.Union(_strandsBounds);
        Annotations.SetDrawnPieces(DrawnPiecesBounds);
    }

    /// <summary>
    /// Mirrors `SetBarsBounds` for strands and writes the same union.
    /// </summary>
    private void SetStrandsBounds(Core.Visualization.Rect2D bounds)
    {
        _strandsBounds = bounds;
        DrawnPiecesBounds = _barsBounds.Union(_strandsBounds);
        Annotations.SetDrawnPieces(DrawnPiecesBounds);
    }

    /// <summary>
    /// Compute and update the strand visualization (circles at strand
    /// positions), the tendon ducts and the strand info line. Strands and
    /// ducts are drawn on their own surfaces, not onto
    /// <c>ReinforcementGeometry</c>.
    /// </summary>
    private void UpdateStrandVisualization(PrestressingState prestressing)
    {
        using var perf = PerformanceLogger.Time("SectionVis.UpdateStrand", $"strands={prestressing.StrandCount}");

        // With no strands, the strand bounds are set to empty, so the drawn-pieces union falls
        // back to the bars alone, and the strand and duct geometry and the info line are cleared.
        if (prestressing.StrandCount == 0)
        {
            SetStrandsBounds(Core.Visualization.Rect2D.Empty);
            StrandGeometry = null;
            DuctGeometry = null;
            StrandInfo = string.Empty;
            return;
        }

        // Strand placements are resolved against the overall section width.
        double sectionWidth = _stateStore.CurrentState.Geometry.OverallWidth;

        // Each placement is resolved against the overall section width, and its area in mm² is
        // turned into an equivalent diameter in millimetres for the drawn circle.
        var placements = prestressing.Layout
            .ResolvePlacements(sectionWidth)
            .Select(p => new StrandPlacement(p.X, p.Y, EquivalentDiameter.Of(UnitsNet.Area.FromSquareMillimeters(p.Area_mm2)).Millimeters))
            .ToList();

        // Post-tensioned systems carry a duct diameter; others draw no ducts.
        double ductDiameter = prestressing.System is TendonSystem.PostTensionedBonded { DuctDiameter_mm: var bonded }
            ? bonded
            : prestressing.System is TendonSystem.PostTensionedUnbonded { DuctDiameter_mm: var unbonded }
                ? unbonded
                : 0d;

        // Only strands and the duct diameter are set; a diameter of 0 is passed for systems that
        // are not post-tensioned.
        var renderModel = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Strands = placements,
            DuctDiameter = ductDiameter
        });

        // Bars and strands share one drawn-pieces frame.
        SetStrandsBounds(SectionRenderer.DrawnPiecesBounds(renderModel));

        // Strand circles and ducts are frozen separately because they are bound to separate
        // surfaces.
        GeometryGroup newStrandGeometry = SectionFigureGeometry.ToGeometry(renderModel.Strands);
        newStrandGeometry?.Freeze();
        StrandGeometry = newStrandGeometry;

        GeometryGroup newDuctGeometry = SectionFigureGeometry.ToGeometry(renderModel.Ducts);
        newDuctGeometry?.Freeze();
        DuctGeometry = newDuctGeometry;

        StrandInfo = StrandInfoLine.For(prestressing);
    }

    /// <summary>
    /// Compute and update the stirrup visualization. <c>isSlab</c> selects
    /// whether the cage is built from beam bars or slab layers.
    /// </summary>
    private void UpdateStirrupVisualization(StirrupState stirrups, GeometryState geometry, bool isSlab, ReinforcementState reinforcement, SlabReinforcementState slab)
    {
        // Rebuilds the stirrup cage around either the beam bars or the slab layers and sets its
        // caption and stroke widths.
        using var perf = PerformanceLogger.Time("SectionVis.UpdateStirrup");

        double sectionWidth = geometry.OverallWidth;
        double sectionHeight = geometry.OverallHeight;
        // Every condition must hold; for example, a zero height while the geometry is still being
        // entered hides the stirrup.
        bool shouldShow = stirrups.IsEnabled && stirrups.Diameter > 0 && sectionWidth > 0 && sectionHeight > 0;

        // On this path the stroke thicknesses are not touched and keep their last values.
        if (!shouldShow)
        {
            StirrupGeometry = null;
            StirrupInfo = string.Empty;
            return;
        }

        // `_stirrupDiameter` is updated only after the gate above and feeds the stroke widths at
        // the end of the method.
        _stirrupDiameter = stirrups.Diameter;

        // Required cover for the link drawing.
        double requiredCover = _coverAdequacyService.GetRequiredNominalCover_mm(_stateStore.CurrentState, stirrups.Diameter);

        // The outline is the origin-based overall width × height rectangle. Depending on `isSlab`,
        // either the beam bars or the slab layers go in and the other list is empty, and the
        // stirrup input uses the required cover computed above.
        var renderModel = SectionRenderer.Build(SectionRenderInput.Empty with
        {
            Outline = new SectionOutlineInput.Rect(new Core.Visualization.Rect2D(0, 0, sectionWidth, sectionHeight)),
            Bars = isSlab
                ? []
                : SectionRenderInputFactory.ToRenderBars(reinforcement.Bars),
            SlabLayers = isSlab
                ? SectionRenderInputFactory.ToSlabRenderLayers(slab.Layers)
                : [],
            Stirrup = SectionRenderInputFactory.ToStirrupRenderInput(stirrups, geometry, reinforcement, requiredCover)
        });

        // No stirrup figures means the dimensions could not be drawn.
        if (renderModel.Stirrup.Figures.Count == 0)
        {
            StirrupGeometry = null;
            // Unlike the disabled case, which leaves an empty caption, this tells the user the
            // dimensions failed.
            StirrupInfo = "Invalid dimensions";
            return;
        }

        GeometryGroup stirrupGeometry = SectionFigureGeometry.ToGeometry(renderModel.Stirrup);
        stirrupGeometry?.Freeze();
        StirrupGeometry = stirrupGeometry;
        // A link caption starts with its leg count, for example "2-leg ", and a smeared stirrup's
        // caption starts with "Links"; both then give the diameter and spacing label.
        StirrupInfo = stirrups.Match(
            link => $"{link.LegCount}-leg {SlabLayerLabel.For(link.Diameter, link.Spacing)}",
            smeared => $"Links {SlabLayerLabel.For(smeared.Diameter, smeared.TransverseSpacing)}");

        // The stroke equals the stirrup diameter, and the outline is 2 wider: a 10 mm stirrup
        // gives strokes of 10 and 12.
        StirrupStrokeThickness = _stirrupDiameter;
        StirrupOutlineThickness = _stirrupDiameter + 2.0;
    }

    /// <summary>
    /// Compute and update the junction-bars visualization. Stroke thickness
    /// follows the bar diameter; ledge vs web-flange wording is decided here.
    /// </summary>
    private void UpdateJunctionBarsVisualization(JunctionBarsOnSection? stated)
    {
        // With no junction bars, the geometry and the caption are null and the strokes become 0
        // and 2.0, because the outline width is always the diameter plus 2.
        GeometryGroup junctionGeometry = stated is null
            ? null
            : SectionFigureGeometry.ToGeometry(stated.Bars);
        junctionGeometry?.Freeze();
        JunctionBarsGeometry = junctionGeometry;
        JunctionBarsStrokeThickness = stated?.Diameter_mm ?? 0d;
        JunctionBarsOutlineThickness = (stated?.Diameter_mm ?? 0d) + 2.0;
        // `IsLedge` chooses between the ledge wording and the web-flange shear wording; both use
        // the same diameter and spacing label.
        JunctionBarsInfo = stated is not { } j
            ? null
            : j.IsLedge
                ? LedgeCopy.DrawnBars(SlabLayerLabel.For(j.Diameter_mm, j.Spacing_mm))
                : WebFlangeShearCheckCopy.DrawnBars(SlabLayerLabel.For(j.Diameter_mm, j.Spacing_mm));
    }

    /// <summary>
    /// Applies the analysed section to the Mesh tab. <see cref="MeshSurfaceProjection.Project"/>
    /// projects the surface; <see cref="MeshTabCanvas"/> packages the triangles, bar outlines and info line.
    /// When no package is produced, the last mesh geometry stays visible.
    /// </summary>
    private void ApplyMeshFromAnalysedSection(Computed<ConcreteSection> computed)
    {
        // The projected surface is always stored, even when no canvas package can be built from
        // it.
        MeshSurfaceState next = MeshSurfaceProjection.Project(computed);
        MeshTabCanvas pack = MeshTabCanvas.For(next);
        // A null package leaves the previous triangles, bar outlines and info in place.
        if (pack is not null)
        {
            MeshTriangleGeometry = pack.Triangles;
            MeshBarOutlinesGeometry = pack.BarOutlines;
            MeshInfo = pack.Info;
        }
        MeshSurface = next;
    }


    #region Ultimate limit state failure-state chip settings subscriptions

    /// <summary>
    /// Stream of changes to the ULS failure load path and the minimum
    /// eccentricity mode. Forwards a single <see cref="Unit"/> per distinct edit.
    /// </summary>
    private IObservable<Unit> UlsFailureStateSettingChanges()
    {
        // The value tuple compares element-wise, so state changes that leave both settings as they
        // were emit nothing; the first value that arrives always passes.
        return _stateStore.State
            .Select(s => (s.DesignCheckSettings.UlsFailureLoadPath, s.DesignCheckSettings.MinimumEccentricityMode))
            .DistinctUntilChanged()
            .Select(_ => Unit.Default);
    }

    #endregion ultimate limit state failure-state chip settings subscriptions

    #region Provider-settled two-gate tail

    /// <summary>
    /// True only when neither the section provider nor the stress-results provider has work in
    /// flight.
    /// </summary>
    private bool ProvidersSettled() =>
        !_sectionProvider.CurrentSection.InFlight && !_stressResultsProvider.CurrentResults.InFlight;

    /// <summary>
    /// `hold` only ghosts the current drawing and leaves every other field as it was; otherwise the
    /// ghost is cleared, the withheld explanation is recorded, and the zone is either hidden or
    /// rebuilt from `result`.
    /// </summary>
    private void ApplyCompressionZoneResult(
        CompressionZoneProjection? result,
        bool hold,
        string withheld)
    {
        if (hold)
        {
            IsCompressionGhosted = true;
            return;
        }

        IsCompressionGhosted = false;
        CompressionWithheldExplanation = withheld;

        // With no projection, the zone, the neutral axis, the load-path link and the
        // applied-moment axis are hidden; `NeutralAxisDepth` and the stage keep their earlier
        // values.
        if (result is not { } p)
        {
            ShowCompressionZone = false;
            ShowNeutralAxis = false;
            ShowUlsLoadPathLink = false;
            AppliedMomentAxisLine = null;
            CanShowAppliedMomentAxis = false;
            return;
        }

        NeutralAxisAngle = p.BendingAxis;
        IsBiaxial = p.IsBiaxial;
        // The applied-moment axis is reset before the geometry check, so an early return below
        // cannot leave a stale axis line showing.
        AppliedMomentAxisLine = null;
        CanShowAppliedMomentAxis = false;
        NeutralAxisDepth = p.NeutralAxisDepth;
        CurrentStage = p.Stage;
        UpdateStageBadge(p.Stage);
        CompressionStateCaption = CompressionZoneCopy.StateCaption(p.Stage);

        // The stage decides the drawn state.
        DrawnState.ApplyDrawnState(p.Stage, p.CapacityPoint);

        // Without a current geometry, only the stage and axis fields are updated; the zone
        // geometry, the lines and the `Show` flags keep their earlier values.
        CPGeom? geom = _currentGeometry;
        if (geom is null) return;

        // `Viewport.ContentBounds` is the origin-based width × height frame that
        // `UpdateVisualization` set, so the zone lines up with the drawn outline.
        var fitBounds = ToRect(Viewport.ContentBounds);
        CompressionZoneGeometry = CompressionZoneGeometryService.CreateCompressionZoneGeometry(
            geom, NeutralAxisDepth, p.BendingAxis, fitBounds);
        NeutralAxisLine = CompressionZoneGeometryService.CreateNeutralAxisLine(
            geom, NeutralAxisDepth, p.BendingAxis, fitBounds);
        AppliedMomentAxisLine = CompressionZoneGeometryService.CreateAppliedMomentAxisLine(
            geom, NeutralAxisDepth, p.BendingAxis, p.AppliedMomentAxis, fitBounds);
        CanShowAppliedMomentAxis = AppliedMomentAxisLine is not null;

        // The dimension line depends on the zoom level and is labelled "x" with the subscript from
        // the drawn state.
        DimensionLineData = CompressionZoneGeometryService.CalculateDimensionLine(
            geom, NeutralAxisDepth, p.BendingAxis, fitBounds, Viewport.ZoomLevel, "x",
            DrawnState.NeutralAxisSymbolSubscript);
        // This must run after `CompressionZoneGeometry` is assigned, because the hatch is built
        // from it.
        RebuildCompressionHatch();
        // A depth of 123.456 mm shows as "123.5".
        NeutralAxisDepthFormatted = $"{NeutralAxisDepth.Millimeters:F1}";
        NeutralAxisDepthUnit = "mm";
        // Each element is shown only when the geometry service actually produced its geometry.
        ShowCompressionZone = CompressionZoneGeometry is not null;
        ShowNeutralAxis = NeutralAxisLine is not null;

        // The load-path link is shown only for failure stages.
        ShowUlsLoadPathLink = CompressionZoneCopy.IsFailureState(p.Stage);
    }

    /// <summary>
    /// Uses the current zone geometry and zoom level, so calling this before the zone is assigned
    /// would hatch the previous zone.
    /// </summary>
    private void RebuildCompressionHatch() =>
        CompressionHatchLinesGeometry = CompressionZoneGeometryService.CreateCompressionHatch(
            CompressionZoneGeometry, Viewport.ZoomLevel);

    /// <summary>
    /// The badge text comes from the stage alone.
    /// </summary>
    private void UpdateStageBadge(AnalysisStage stage) =>
        StageBadgeText = CompressionZoneCopy.StageLabel(stage);

    #endregion Compression-zone reveal
}
