/*
 * Wires the section drawing view to its visualization view model with ReactiveUI bindings and
 * subscriptions, and registers every one of them in a single CompositeDisposable so they all end
 * together. Geometry properties fill the Data of Path elements, and viewport values set their
 * stroke thickness. Annotation flags show or hide canvases and markers, marker coordinates become
 * Canvas attached properties, and info strings fill text blocks. The zoom panel's overlay toggles
 * are two-way bound to the annotation flags, but the force-arrow toggle comes back to the view
 * model through an event.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

using ZalroNo.Section.Core.Models;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Binds <see cref="SectionTabView"/> to its <see cref="SectionVisualizationViewModel"/>.
/// </summary>
internal static class SectionTabBinder
{
    /// <summary>
    /// Every binding goes into d, and disposing d detaches them all. view.ViewModel is read once at
    /// the start, and the dimension-control call further down dereferences that captured value
    /// directly, so a null view model at call time throws there.
    /// </summary>
    public static void Bind(CompositeDisposable d, SectionTabView view)
    {
        var viewModel = view.ViewModel;

        // The section outline, topping and slab strip edge all take
        // Viewport.SectionStrokeThickness, so the concrete edges share one width.
        view.OneWayBind(viewModel,
            x => x.SectionPath,
            v => v.SectionPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.SectionStrokeThickness,
            v => v.SectionPath.StrokeThickness)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.ToppingGeometry,
            v => v.ToppingPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.SectionStrokeThickness,
            v => v.ToppingPath.StrokeThickness)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.SlabStripEdgeGeometry,
            v => v.SlabStripEdgePath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.SectionStrokeThickness,
            v => v.SlabStripEdgePath.StrokeThickness)
            .DisposeWith(d);

        // The topping mesh, main reinforcement, ducts and strands use
        // Viewport.ReinforcementStrokeThickness rather than the section thickness.
        view.OneWayBind(viewModel,
            x => x.ToppingMeshGeometry,
            v => v.ToppingMeshPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.ReinforcementStrokeThickness,
            v => v.ToppingMeshPath.StrokeThickness)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.ReinforcementGeometry,
            v => v.ReinforcementPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.ReinforcementStrokeThickness,
            v => v.ReinforcementPath.StrokeThickness)
            .DisposeWith(d);

        // JunctionBarsGeometry feeds two paths. One is stroked with JunctionBarsOutlineThickness
        // and the other with JunctionBarsStrokeThickness, so the same shape is drawn twice at
        // different widths.
        view.OneWayBind(viewModel,
            x => x.JunctionBarsGeometry,
            v => v.JunctionBarsOutlinePath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.JunctionBarsOutlineThickness,
            v => v.JunctionBarsOutlinePath.StrokeThickness)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.JunctionBarsGeometry,
            v => v.JunctionBarsPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.JunctionBarsStrokeThickness,
            v => v.JunctionBarsPath.StrokeThickness)
            .DisposeWith(d);

        // Stirrups use the same paired-path arrangement as junction bars: one geometry, an outline
        // path and a main path, each with its own thickness property.
        view.OneWayBind(viewModel,
            x => x.StirrupGeometry,
            v => v.StirrupOutlinePath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.StirrupOutlineThickness,
            v => v.StirrupOutlinePath.StrokeThickness)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.StirrupGeometry,
            v => v.StirrupPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.StirrupStrokeThickness,
            v => v.StirrupPath.StrokeThickness)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.DuctGeometry,
            v => v.DuctPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.ReinforcementStrokeThickness,
            v => v.DuctPath.StrokeThickness)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.StrandGeometry,
            v => v.StrandPath.Data)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.ReinforcementStrokeThickness,
            v => v.StrandPath.StrokeThickness)
            .DisposeWith(d);

        // BindAll is given all ten dimension controls and returns one disposable, which goes into
        // d like the individual bindings.
        viewModel.Viewport.BindAll(
            view.WidthDimensionControl,
            view.HeightDimensionControl,
            view.CoreDiameterDimensionControl,
            view.CorePitchDimensionControl,
            view.FlangeThicknessDimensionControl,
            view.WebWidthDimensionControl,
            view.CgTopDimensionControl,
            view.CgBottomDimensionControl,
            view.CentroidTopDimensionControl,
            view.CentroidBottomDimensionControl)
            .DisposeWith(d);

        // WhenAnyValue follows the whole ViewModel.Annotations path from the view. A replaced view
        // model or Annotations object therefore still updates the canvas. It also emits the
        // current value on subscription, so the canvas starts in the right state.
        view.WhenAnyValue(x => x.ViewModel.Annotations.ShowSectionDimensions)
            .Subscribe(show => view.DimensionLinesCanvas.Visibility = show.ToVisibility())
            .DisposeWith(d);

        // These four dimension controls belong to the canvas toggled just above. Each one receives
        // its line from the matching Annotations property.
        view.OneWayBind(viewModel,
            x => x.Annotations.WidthDimensionLine,
            v => v.WidthDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.HeightDimensionLine,
            v => v.HeightDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CoreDiameterDimensionLine,
            v => v.CoreDiameterDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CorePitchDimensionLine,
            v => v.CorePitchDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.FlangeThicknessDimensionLine,
            v => v.FlangeThicknessDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.WebWidthDimensionLine,
            v => v.WebWidthDimensionControl.DimensionLine)
            .DisposeWith(d);

        // The centroid group is hidden or shown as a whole here. Its marker's X and Y are pushed
        // separately through Canvas.SetLeft and Canvas.SetTop.
        view.WhenAnyValue(x => x.ViewModel.Annotations.ShowCentroid)
            .Subscribe(show => view.CentroidCanvas.Visibility = show.ToVisibility())
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.Annotations.CentroidX)
            .Subscribe(x => Canvas.SetLeft(view.CentroidMarker, x))
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.Annotations.CentroidY)
            .Subscribe(y => Canvas.SetTop(view.CentroidMarker, y))
            .DisposeWith(d);
        // The same InverseZoomLevel value is passed to the centroid, elastic centroid and origin
        // axes markers.
        view.OneWayBind(viewModel,
            x => x.Viewport.InverseZoomLevel,
            v => v.CentroidMarker.InverseScale)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CentroidOverVoid,
            v => v.CentroidMarker.OverVoid)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CgTopDimensionLine,
            v => v.CgTopDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CgBottomDimensionLine,
            v => v.CgBottomDimensionControl.DimensionLine)
            .DisposeWith(d);

        view.WhenAnyValue(x => x.ViewModel.Annotations.ShowElasticCentroid)
            .Subscribe(show => view.ElasticCentroidCanvas.Visibility = show.ToVisibility())
            .DisposeWith(d);
        // ElasticCentroid is nullable. On null the handler returns without touching the marker, so
        // it keeps its last position. Hiding it is left to the visibility subscriptions.
        view.WhenAnyValue(x => x.ViewModel.Annotations.ElasticCentroid)
            .Subscribe(ec =>
            {
                if (ec is not { } point)
                {
                    return;
                }

                Canvas.SetLeft(view.ElasticCentroidMarker, point.X);
                Canvas.SetTop(view.ElasticCentroidMarker, point.Y);
            })
            .DisposeWith(d);
        // Marker visibility is separate from the elastic centroid canvas. The marker can be hidden
        // while the canvas is visible, for example while the dimension controls stay shown.
        view.WhenAnyValue(x => x.ViewModel.Annotations.ShowElasticCentroidMarker)
            .Subscribe(show => view.ElasticCentroidMarker.Visibility = show.ToVisibility())
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.InverseZoomLevel,
            v => v.ElasticCentroidMarker.InverseScale)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.ElasticCentroidOverVoid,
            v => v.ElasticCentroidMarker.OverVoid)
            .DisposeWith(d);
        // LabelBelow is true whenever ShowCentroid is true. The elastic centroid label therefore
        // flips below its marker only while the centroid marker is enabled.
        view.OneWayBind(viewModel,
            x => x.Annotations.ShowCentroid,
            v => v.ElasticCentroidMarker.LabelBelow)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CentroidTopDimensionLine,
            v => v.CentroidTopDimensionControl.DimensionLine)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Annotations.CentroidBottomDimensionLine,
            v => v.CentroidBottomDimensionControl.DimensionLine)
            .DisposeWith(d);

        view.WhenAnyValue(x => x.ViewModel.Annotations.ShowOriginAxes)
            .Subscribe(show => view.OriginAxesCanvas.Visibility = show.ToVisibility())
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.Annotations.OriginX)
            .Subscribe(x => Canvas.SetLeft(view.OriginAxesMarker, x))
            .DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.Annotations.OriginY)
            .Subscribe(y => Canvas.SetTop(view.OriginAxesMarker, y))
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.Viewport.InverseZoomLevel,
            v => v.OriginAxesMarker.InverseScale)
            .DisposeWith(d);

        // Force arrow visibility is read from ShowForceArrows on the view model itself, not from
        // Annotations like the other overlays.
        view.WhenAnyValue(x => x.ViewModel.ShowForceArrows)
            .Subscribe(show => view.ForceArrowsItems.Visibility = show.ToVisibility())
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.ForceArrows.AllArrows,
            v => v.ForceArrowsItems.ItemsSource)
            .DisposeWith(d);

        view.OneWayBind(viewModel,
            x => x.SectionInfo,
            v => v.SectionInfoText.Text)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.ReinforcementInfo,
            v => v.ReinforcementInfoText.Text)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.StirrupInfo,
            v => v.StirrupInfoText.Text)
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.JunctionBarsInfo,
            v => v.JunctionBarsInfoText.Text)
            .DisposeWith(d);
        // JunctionBarsInfo is bound twice, once as text and once as visibility. Null gives false
        // through ToVisibility, while any non-null string, even an empty one, gives true.
        view.OneWayBind(viewModel,
            x => x.JunctionBarsInfo,
            v => v.JunctionBarsInfoText.Visibility,
            info => (info != null).ToVisibility())
            .DisposeWith(d);
        view.OneWayBind(viewModel,
            x => x.StrandInfo,
            v => v.StrandInfoText.Text)
            .DisposeWith(d);

        // The zoom panel, its border and the "Section Drawing" title are handed to
        // ZoomPanelChromeBinder. It registers its own bindings in the same d.
        ZoomPanelChromeBinder.Bind(d, view, view.SectionZoomPanel, view.VisualizationBorder,
            "Section Drawing");

        // These four bindings are two-way. Toggling a button on the zoom panel writes the matching
        // Annotations flag, and the WhenAnyValue subscriptions above then update the canvases.
        view.Bind(viewModel,
            x => x.Annotations.ShowSectionDimensions,
            v => v.SectionZoomPanel.ShowDimensions)
            .DisposeWith(d);
        view.Bind(viewModel,
            x => x.Annotations.ShowCentroid,
            v => v.SectionZoomPanel.ShowCG)
            .DisposeWith(d);
        view.Bind(viewModel,
            x => x.Annotations.ShowElasticCentroid,
            v => v.SectionZoomPanel.ShowEC)
            .DisposeWith(d);
        view.Bind(viewModel,
            x => x.Annotations.ShowOriginAxes,
            v => v.SectionZoomPanel.ShowOriginAxes)
            .DisposeWith(d);

        // ShowForceArrows flows only from the view model to the panel. User clicks reach the view
        // model through the event subscription below and are written to UserForceArrowsToggle, so
        // ShowForceArrows is never written from the view.
        view.OneWayBind(viewModel,
            x => x.ShowForceArrows,
            v => v.SectionZoomPanel.ShowForceArrows)
            .DisposeWith(d);

        // FromEventPattern attaches the handler when subscribed and detaches it when d is
        // disposed. At event time the handler reads both view.ViewModel and the panel's current
        // ShowForceArrows value, rather than the view model captured at the start.
        Observable.FromEventPattern<System.Windows.RoutedEventHandler, System.Windows.RoutedEventArgs>(
                h => view.SectionZoomPanel.ForceArrowsToggled += h,
                h => view.SectionZoomPanel.ForceArrowsToggled -= h)
            .Subscribe(_ =>
                view.ViewModel.UserForceArrowsToggle = view.SectionZoomPanel.ShowForceArrows)
            .DisposeWith(d);
    }
}
