/*
 * Connects a StrainForceTabView to its diagram view model with ReactiveUI, and registers every
 * subscription in one CompositeDisposable. A single "has figure" stream, true only while the state
 * is Drawn, controls whether the info chip, the verdict line and the panel chrome are visible.
 * Ghosting changes only the opacity of the panels. Each new visuals record is pushed into path
 * Data and Clip properties and into item sources. The same record is used to recompute the split
 * and graded fills and to move the label hosts on their canvases. The state stream also drives the
 * overlay surfaces, and the zoom panel receives copy and pop-out chrome.
 */
using ZalroNo.Desktop.Markup;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// The strain/force section's reactive wiring: everything the binder observes lives on
/// <see cref="StrainForceDiagramViewModel"/>; the drawn figure arrives as one visuals record whose
/// geometries are bound as paths and whose labels are placed on their canvases.
/// </summary>
internal static class StrainForceTabBinder
{
    /// <summary>
    /// All bindings and subscriptions made here are added to d, so disposing d removes every one of
    /// them at once.
    /// </summary>
    public static void Bind(CompositeDisposable d, StrainForceTabView view)
    {
        var vm = view.ViewModel;
        // DistinctUntilChanged lets the visibility handlers run only when the figure appears or
        // disappears. A Drawn state replaced by another Drawn state with new data emits nothing.
        var hasFigure = view.WhenAnyValue(x => x.ViewModel.State).Select(s => s is StrainForceDiagramState.Drawn).DistinctUntilChanged();

        // HostsChrome is read when hasFigure emits and is not observed itself. A change to it is
        // therefore applied only at the next figure transition.
        hasFigure.Subscribe(show => view.DiagramInfoChip.Visibility = (show && view.HostsChrome).ToVisibility()).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramNADepthFormatted, v => v.DiagramInfoChip.NeutralAxisDepth).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramNADepthUnit, v => v.DiagramInfoChip.NeutralAxisUnit).DisposeWith(d);
        // These bindings follow the DrawnState sub-object, so the chip shows values from the drawn
        // state rather than top-level view model properties.
        view.OneWayBind(vm, x => x.DrawnState.NeutralAxisSymbolSubscript, v => v.DiagramInfoChip.NeutralAxisSubscript).DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityNRdFormatted, v => v.DiagramInfoChip.CapacityNRd).DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityMRdxFormatted, v => v.DiagramInfoChip.CapacityMRdx).DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.CapacityMRdyFormatted, v => v.DiagramInfoChip.CapacityMRdy).DisposeWith(d);
        view.OneWayBind(vm, x => x.CapacityMRdxSubscript, v => v.DiagramInfoChip.CapacityMRdxSubscript).DisposeWith(d);
        view.OneWayBind(vm, x => x.CapacityMRdySubscript, v => v.DiagramInfoChip.CapacityMRdySubscript).DisposeWith(d);
        view.OneWayBind(vm, x => x.DrawnState.ShowCapacityForces, v => v.DiagramInfoChip.ShowCapacityForces).DisposeWith(d);
        // The caption is recomputed whenever either the VM caption or the state changes. For Drawn
        // data that carries prestress, the prestress bond text replaces the VM caption. Withheld
        // and AwaitingInput clear it to null.
        view.WhenAnyValue(x => x.ViewModel.DrawnState.StrainForceUltimateCaption, x => x.ViewModel.State,
            (caption, state) => state switch
            {
                StrainForceDiagramState.Drawn drawn => drawn.Data?.Prestress is { } prestress
                    ? PrestressBondCopy.DrawnAt(prestress)
                    : caption,
                StrainForceDiagramState.Withheld or StrainForceDiagramState.AwaitingInput => null,
            })
            .Subscribe(caption => view.DiagramInfoChip.Caption = caption!).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramStageBadgeText, v => v.DiagramInfoChip.StageText).DisposeWith(d);
        // CombineLatest emits nothing until both the verdict and hasFigure have produced a value,
        // and it then re-emits when either one changes. In the tuple, First is the verdict and
        // Second is the figure flag.
        view.WhenAnyValue(x => x.ViewModel.DiagramStressStateVerdict)
            .CombineLatest(hasFigure)
            .Subscribe(t =>
            {
                // The verdict goes through InlineMath.SetText rather than a plain Text assignment.
                // It is set even while hidden, so it is already current when the figure appears.
                InlineMath.SetText(view.DiagramVerdictText, t.First.Value);
                // The verdict is shown only when a figure exists and the verdict is not empty. For
                // example, Drawn with an empty verdict keeps it collapsed.
                view.DiagramVerdictText.Visibility = (t.Second && !t.First.IsEmpty).ToVisibility();
            }).DisposeWith(d);
        // The panel caption's crack-risk disclosure; its wording is the VM's.
        view.OneWayBind(vm, x => x.DiagramCrackRiskDisclosure, v => v.DiagramCrackRiskNote.LiteralText).DisposeWith(d);
        // A ghosted diagram stays drawn but its panels are dimmed.
        view.WhenAnyValue(x => x.ViewModel.IsDiagramGhosted).Subscribe(ghosted =>
        {
            // Opacity is applied to the three canvases, the two vertical separators and the three
            // headers. DiagramHorizontalSeparator is not included in that list.
            var opacity = ghosted ? 0.45 : 1.0;
            view.DiagramSectionCanvas.Opacity = opacity;
            view.DiagramStrainCanvas.Opacity = opacity;
            view.DiagramForceCanvas.Opacity = opacity;
            view.DiagramSeparator1.Opacity = opacity;
            view.DiagramSeparator2.Opacity = opacity;
            view.DiagramSectionHeader.Opacity = opacity;
            view.DiagramStrainHeader.Opacity = opacity;
            view.DiagramForceHeader.Opacity = opacity;
        }).DisposeWith(d);
        // Headers, separators and canvases follow the figure; the stacked layout swaps the first
        // vertical separator and the section header for the horizontal separator.
        hasFigure.Subscribe(show =>
        {
            // StackedSection is read when hasFigure emits. For example, with show true and
            // StackedSection true, the first vertical separator and the section header collapse
            // and the horizontal separator appears. With StackedSection false the opposite holds.
            view.DiagramSeparator1.Visibility = (show && !view.StackedSection).ToVisibility();
            view.DiagramHorizontalSeparator.Visibility = (show && view.StackedSection).ToVisibility();
            view.DiagramSeparator2.Visibility = (show).ToVisibility();
            view.DiagramSectionHeader.Visibility = (show && !view.StackedSection).ToVisibility();
            view.DiagramStrainHeader.Visibility = (show).ToVisibility();
            view.DiagramForceHeader.Visibility = (show).ToVisibility();
            view.DiagramSectionCanvas.Visibility = (show).ToVisibility();
            view.DiagramStrainCanvas.Visibility = (show).ToVisibility();
            view.DiagramForceCanvas.Visibility = (show).ToVisibility();
        }).DisposeWith(d);

        // Each path's Data follows a geometry on the visuals record. Every new record from the
        // view model replaces all of these geometries.
        view.OneWayBind(vm, x => x.DiagramVisuals.Uncut, v => v.DiagUncutOutline.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.SectionOutline, v => v.DiagSectionOutline.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.CompressionZone, v => v.DiagCompressionZone.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.CompressionHatch, v => v.DiagCompressionHatch.Data).DisposeWith(d);
        // The compression-zone geometry also serves as the hatch's Clip, which confines the hatch
        // pattern to the zone.
        view.OneWayBind(vm, x => x.DiagramVisuals.CompressionZone, v => v.DiagCompressionHatch.Clip).DisposeWith(d);
        // The fills depend on more than one geometry, so they are recomputed from the whole record
        // rather than bound. The null-conditional accesses pass nulls to the helpers when no
        // visuals record is present.
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals).Subscribe(visuals =>
        {
            DiagramFills.GradeFromFibre(view.DiagCompressionZone, visuals?.CompressionZone, visuals?.SectionOutline);
            DiagramFills.SplitAtZeroStrain(view.StrainProfile, visuals?.StrainZeroLine);
            DiagramFills.SplitStressBlockAtZero(view.StressBlockOutline, view.StressBlockHatch, visuals?.ForceBaseline);
        }).DisposeWith(d);
        // The section outline feeds two paths: the filled outline above and this edge stroke.
        view.OneWayBind(vm, x => x.DiagramVisuals.SectionOutline, v => v.DiagSectionEdge.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.SectionNeutralAxisLine, v => v.DiagNALine.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.Bars, v => v.DiagBarGeometry.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.Strands, v => v.DiagStrandGeometry.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.AbsentStrands, v => v.DiagAbsentStrandGeometry.Data).DisposeWith(d);
        // Label text is bound here, while its position is applied separately by Place each time
        // the label record changes.
        view.OneWayBind(vm, x => x.DiagramVisuals.NeutralAxisLabel.Text, v => v.DiagNALabelText.Text).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals.NeutralAxisLabel)
            .Subscribe(label => Place(view.DiagNALabelHost, label))
            .DisposeWith(d);

        view.OneWayBind(vm, x => x.DiagramVisuals.StrainZeroLine, v => v.StrainZeroLine.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainConnectors, v => v.StrainConnectors.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainProfile, v => v.StrainProfile.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainLine, v => v.StrainLine.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainNeutralAxisLine, v => v.StrainNALine.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainTicks, v => v.StrainTicks.Data).DisposeWith(d);
        // The strain labels follow the same pattern: text is bound, and the host is moved by
        // Place.
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainTopLabel.Text, v => v.StrainTopLabel.Text).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals.StrainTopLabel)
            .Subscribe(label => Place(view.StrainTopLabelHost, label))
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StrainBottomLabel.Text, v => v.StrainBottomLabel.Text).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals.StrainBottomLabel)
            .Subscribe(label => Place(view.StrainBottomLabelHost, label))
            .DisposeWith(d);

        // The force baseline is bound here as a path and is also used above to split the stress
        // block at zero.
        view.OneWayBind(vm, x => x.DiagramVisuals.ForceBaseline, v => v.ForceBaseline.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StressTopLabel.Text, v => v.StressTopLabel.Text).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals.StressTopLabel)
            .Subscribe(label => Place(view.StressTopLabelHost, label))
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StressBottomLabel.Text, v => v.StressBottomLabel.Text).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.DiagramVisuals.StressBottomLabel)
            .Subscribe(label => Place(view.StressBottomLabelHost, label))
            .DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StressBlock, v => v.StressBlockOutline.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StressBlockHatch, v => v.StressBlockHatch.Data).DisposeWith(d);
        // The stress block geometry clips its own hatch, in the same way the compression zone
        // clips the section hatch.
        view.OneWayBind(vm, x => x.DiagramVisuals.StressBlock, v => v.StressBlockHatch.Clip).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.ForceNeutralAxisLine, v => v.ForceNALine.Data).DisposeWith(d);
        // Arrows and stress marks are supplied as item sources, so their templates draw each item.
        view.OneWayBind(vm, x => x.DiagramVisuals.Arrows, v => v.DiagramForceArrowsControl.ItemsSource).DisposeWith(d);
        view.OneWayBind(vm, x => x.DiagramVisuals.StressMarks, v => v.StressMarksControl.ItemsSource).DisposeWith(d);

        // One surface and three textual states: no load case, empty and withheld.
        StrainForceSurfaceBinder.Bind(
            view.WhenAnyValue(x => x.ViewModel.State),
            view.DiagramNoLoadCaseOverlay,
            view.DiagramEmptyState,
            view.DiagramWithheldBanner).DisposeWith(d);

        // Copy and pop-out chrome for the zoom panel hosting the diagram.
        ZoomPanelChromeBinder.WireCopyAndPopOut(d, view.StrainForceZoomPanel, view.StrainForceBorder,
            "Strain/Force Diagram",
            () => view.ViewModel?.RequestPopOut());
    }

    /// <summary>
    /// Place moves a label host to the canvas coordinates carried by the label.
    /// </summary>
    internal static void Place(UIElement host, DiagramLabelVisual label)
    {
        // Canvas.Left and Canvas.Top are attached properties, so they position the host only when
        // its parent is a Canvas.
        Canvas.SetLeft(host, label.X);
        Canvas.SetTop(host, label.Y);
    }
}
