/*
 * Connects the compression tab's controls to its view model through ReactiveUI bindings, every one
 * of them added to the caller's CompositeDisposable so that disposing it removes them all
 * together. Values mostly flow one way from the view model into the canvas paths, the info chip,
 * the dimension control and the overlays. Visibility and opacity are set by WhenAnyValue
 * subscriptions that turn booleans into Visibility through ToVisibility. Several view-model values
 * drive more than one target. ShowNeutralAxis controls the chip, the axis line and the dimension
 * control, and CompressionZoneGeometry feeds the fill data, the hatch clip and the fill grading.
 */
using System;
using System.Reactive.Disposables;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Defines the compile-time named reactive bindings for CompressionTabView.
/// </summary>
internal static class CompressionTabBinder
{
    public static void Bind(CompositeDisposable d, CompressionTabView view)
    {
        // Read once here as the source instance for the OneWayBind and BindCommand calls, while
        // the WhenAnyValue subscriptions observe the ViewModel property path on the view itself.
        var vm = view.ViewModel;

        // The info chip follows the neutral-axis setting, the same flag that later shows the axis
        // line and the dimension control.
        view.WhenAnyValue(x => x.ViewModel.ShowNeutralAxis)
            .Subscribe(show => view.CompressionInfoChip.Visibility = show.ToVisibility())
            .DisposeWith(d);

        view.OneWayBind(vm, x => x.UlsLoadPathSummary, v => v.CompressionLoadPathText.Text)
            .DisposeWith(d);

        view.BindCommand(vm, x => x.OpenUlsLoadPathSettingsCommand, v => v.CompressionLoadPathLink)
            .DisposeWith(d);

        // The link appears only when the view model asks for it and a command is present, so a
        // true flag with a null command still hides it and a visible link always has something to
        // run.
        view.WhenAnyValue(x => x.ViewModel.ShowUlsLoadPathLink, x => x.ViewModel.OpenUlsLoadPathSettingsCommand,
            (show, command) => show && command != null)
            .Subscribe(show => view.CompressionLoadPathLink.Visibility = show.ToVisibility())
            .DisposeWith(d);

        // ── Union 5: canvas — compression summary ───────────────────────────────
        view.OneWayBind(vm, x => x.NeutralAxisDepthFormatted, v => v.CompressionInfoChip.NeutralAxisDepth)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.NeutralAxisDepthUnit, v => v.CompressionInfoChip.NeutralAxisUnit)
            .DisposeWith(d);
        // Subscript and the N/M capacity texts come from DrawnState, while the MRdx/MRdy
        // subscripts further down are read from the view model directly.
        view.OneWayBind(vm, x => x.DrawnState.NeutralAxisSymbolSubscript, v => v.CompressionInfoChip.NeutralAxisSubscript)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityNRdFormatted, v => v.CompressionInfoChip.CapacityNRd)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityMRdxFormatted, v => v.CompressionInfoChip.CapacityMRdx)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityMRdyFormatted, v => v.CompressionInfoChip.CapacityMRdy)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.CapacityMRdxSubscript, v => v.CompressionInfoChip.CapacityMRdxSubscript)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.CapacityMRdySubscript, v => v.CompressionInfoChip.CapacityMRdySubscript)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.ShowCapacityForces, v => v.CompressionInfoChip.ShowCapacityForces)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.CompressionStateCaption, v => v.CompressionInfoChip.Caption)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.StageBadgeText, v => v.CompressionInfoChip.StageText)
            .DisposeWith(d);
        // Ghosting dims the canvas to 45% opacity instead of hiding it, so the section stays
        // readable, and clearing the flag restores full opacity.
        view.WhenAnyValue(x => x.ViewModel.IsCompressionGhosted)
            .Subscribe(ghosted => view.CompressionCanvas.Opacity = ghosted ? 0.45 : 1.0)
            .DisposeWith(d);

        // ── Union 5: canvas — section geometry ──────────────────────────────────────────────────
        view.OneWayBind(vm, x => x.SectionPath, v => v.CompressionSectionOutlinePath.Data)
            .DisposeWith(d);
        // The outline and the edge path both take SectionStrokeThickness from the viewport, so
        // their line weights move together with it.
        view.OneWayBind(vm, x => x.Viewport.SectionStrokeThickness, v => v.CompressionSectionOutlinePath.StrokeThickness)
            .DisposeWith(d);
        // ── Zone fill ──────────────────────────────────────────────────────────
        // The hatch reuses the SAME geometry as the fill as its Clip, so a hatch line can never cross the neutral axis.
        view.OneWayBind(vm, x => x.CompressionZoneGeometry, v => v.CompressionZoneFillPath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.CompressionHatchLinesGeometry, v => v.CompressionHatchPath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.HatchStrokeThickness, v => v.CompressionHatchPath.StrokeThickness)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.CompressionZoneGeometry, v => v.CompressionHatchPath.Clip)
            .DisposeWith(d);
        // With two expressions and no selector, WhenAnyValue emits a tuple, so the fill grading
        // reruns whenever either the zone or the outline changes and receives both of them
        // together.
        view.WhenAnyValue(x => x.ViewModel.CompressionZoneGeometry, x => x.ViewModel.SectionPath)
            .Subscribe(t => DiagramFills.GradeFromFibre(view.CompressionZoneFillPath, t.Item1, t.Item2))
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.SectionPath, v => v.CompressionSectionEdgePath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.SectionStrokeThickness, v => v.CompressionSectionEdgePath.StrokeThickness)
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.ShowCompressionZone)
            .Subscribe(show =>
            {
                // The fill, the hatching and the section edge are one tint and stand or fall together.
                var v = show.ToVisibility();
                // The chained assignment gives the fill and the hatch the same value, and the edge
                // path gets it on the next line.
                view.CompressionZoneFillPath.Visibility = view.CompressionHatchPath.Visibility = v;
                view.CompressionSectionEdgePath.Visibility = v;
            })
            .DisposeWith(d);

        // ── Neutral axis ─────────────────────────────────────────────────────────
        view.OneWayBind(vm, x => x.NeutralAxisLine, v => v.CompressionNALinePath.Data)
            .DisposeWith(d);
        // The neutral-axis line and the applied-moment axis share NeutralAxisStrokeThickness, so
        // both axes keep one line weight.
        view.OneWayBind(vm, x => x.Viewport.NeutralAxisStrokeThickness, v => v.CompressionNALinePath.StrokeThickness)
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.ShowNeutralAxis)
            .Subscribe(show => view.CompressionNALinePath.Visibility = show.ToVisibility())
            .DisposeWith(d);

        view.OneWayBind(vm, x => x.AppliedMomentAxisLine, v => v.CompressionAppliedMomentAxisPath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.NeutralAxisStrokeThickness, v => v.CompressionAppliedMomentAxisPath.StrokeThickness)
            .DisposeWith(d);
        // The path shows only when the axis is offered and also wanted, so a true
        // ShowAppliedMomentAxis with CanShowAppliedMomentAxis false keeps it hidden without
        // changing the wanted flag.
        view.WhenAnyValue(x => x.ViewModel.CanShowAppliedMomentAxis, x => x.ViewModel.ShowAppliedMomentAxis,
            (offered, wanted) => offered && wanted)
            .Subscribe(show => view.CompressionAppliedMomentAxisPath.Visibility = show.ToVisibility())
            .DisposeWith(d);
        // The zoom panel's toggle button exists only while the axis is offered, which matches the
        // offered half of the visibility rule above.
        view.WhenAnyValue(x => x.ViewModel.CanShowAppliedMomentAxis)
            .Subscribe(offered => view.CompressionZoomPanel.ShowAppliedMomentAxisButton = offered)
            .DisposeWith(d);
        // The panel's toggle state is linked to ShowAppliedMomentAxis through RefusedEditBinding
        // rather than a plain Bind.
        RefusedEditBinding.Bind(view, vm, x => x.ShowAppliedMomentAxis, v => v.CompressionZoomPanel.ShowAppliedMomentAxis)
            .DisposeWith(d);

        // ── Reinforcement and strands ──────────────────────────────────────────────
        view.OneWayBind(vm, x => x.ReinforcementGeometry, v => v.CompressionReinforcementPath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.ReinforcementStrokeThickness, v => v.CompressionReinforcementPath.StrokeThickness)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.StrandGeometry, v => v.CompressionStrandPath.Data)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.ReinforcementStrokeThickness, v => v.CompressionStrandPath.StrokeThickness)
            .DisposeWith(d);

        // ── Dimension control ─────────────────────────────────────────────────────
        // The neutral-axis setting decides whether it is shown at all.
        view.WhenAnyValue(x => x.ViewModel.ShowNeutralAxis)
            .Subscribe(show => view.NADimensionControl.Visibility = show.ToVisibility())
            .DisposeWith(d);
        // Visibility was set above from ShowNeutralAxis, and these bindings supply the line data,
        // stroke and scale whether or not the control is showing.
        view.OneWayBind(vm, x => x.DimensionLineData, v => v.NADimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.DimensionStrokeThickness, v => v.NADimensionControl.StrokeThickness)
            .DisposeWith(d);
        // The viewport's inverse zoom goes into the dimension control's InverseScale, alongside
        // its own dimension stroke thickness.
        view.OneWayBind(vm, x => x.Viewport.InverseZoomLevel, v => v.NADimensionControl.InverseScale)
            .DisposeWith(d);

        // ── Zoom/pan chrome and status surface ───────────────────────────────────
        ZoomPanelChromeBinder.Bind(d, view, view.CompressionZoomPanel, view.CompressionVisualizationBorder, "Compression Zone");

        // ── Union 2: the two states the canvas cannot draw ───────────────────────────────────
        // Surface 1 — No-load-case empty state (full canvas overlay).
        // Surface 2 — Grade-withheld state (banner over a visible section).
        view.WhenAnyValue(
                x => x.ViewModel.NoLoadCaseSelected,
                x => x.ViewModel.CompressionWithheldExplanation,
                (noCase, withheld) => (NoLoadCase: noCase, Withheld: noCase ? null : withheld))
            .Subscribe(surface =>
            {
                // Withheld was already nulled whenever there is no load case, so the no-load case
                // takes priority. With no case, the overlay and empty state show and the banner
                // hides; with a case and explanation text, the overlay and banner show; with
                // neither, all three hide.
                view.CompressionNoLoadCaseOverlay.Visibility =
                    (surface.NoLoadCase || surface.Withheld != null).ToVisibility();
                view.CompressionEmptyState.Visibility = surface.NoLoadCase.ToVisibility();
                // A null explanation becomes an empty message so the banner never keeps stale text
                // while hidden.
                view.CompressionWithheldBanner.Message = surface.Withheld ?? string.Empty;
                view.CompressionWithheldBanner.Visibility = (surface.Withheld != null).ToVisibility();
            })
            .DisposeWith(d);
        // The empty-state subtitle is bound separately, so its text updates even while the empty
        // state is collapsed.
        view.OneWayBind(vm, x => x.CompressionEmptyStateMessage, v => v.CompressionEmptyState.Subtitle)
            .DisposeWith(d);
    }
}
