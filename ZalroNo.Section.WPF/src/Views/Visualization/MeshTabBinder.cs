using System.Reactive.Disposables;
using System.Windows;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Wires the mesh tab's bindings: the mesh geometry, the section outline, the reinforcement and strands,
/// the mesh surface chrome, the info labels, the toolbar and the field bands.
/// </summary>
internal static class MeshTabBinder
{
    /// <summary>Opacity of the mesh canvas while the mesh surface is dimmed.</summary>
    private const double GhostOpacity = 0.45;

    /// <summary>Binds the tab's view and view-model data.</summary>
    /// <param name="d">The view's composite disposable.</param>
    /// <param name="view">The <see cref="MeshTabView"/> to bind.</param>
    public static void Bind(CompositeDisposable d, MeshTabView view)
    {
        SectionVisualizationViewModel vm = view.ViewModel;
        // The same triangle geometry feeds both the fill and the edge paths. The field bands sit
        // between them in the canvas, so bands cover the fill but not the edges.
        view.OneWayBind(vm, x => x.MeshTriangleGeometry, v => v.MeshFillPath.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.MeshTriangleGeometry, v => v.MeshEdgesPath.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.MeshEdgeStrokeThickness, v => v.MeshEdgesPath.StrokeThickness).DisposeWith(d);
        view.OneWayBind(vm, x => x.SectionPath, v => v.MeshSectionOutlinePath.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.SectionStrokeThickness, v => v.MeshSectionOutlinePath.StrokeThickness).DisposeWith(d);
        view.OneWayBind(vm, x => x.MeshBarOutlinesGeometry, v => v.MeshReinforcementPath.Data).DisposeWith(d);
        view.OneWayBind(vm, x => x.Viewport.ReinforcementStrokeThickness, v => v.MeshReinforcementPath.StrokeThickness).DisposeWith(d);
        // The mesh surface state decides the dimming, the banner and whether the mesh counts show.
        // The section info line stays visible in every state, and the banner shows only when the
        // chrome supplies a message.
        view.WhenAnyValue(x => x.ViewModel.MeshSurface).Subscribe(state =>
        {
            MeshSurfaceChrome chrome = MeshSurfaceChrome.For(state);
            view.MeshCanvas.Opacity = chrome.CanvasIsDimmed ? GhostOpacity : 1d;
            view.MeshNotBuiltBanner.Message = chrome.BannerMessage;
            view.MeshNotBuiltBanner.Visibility = (chrome.BannerMessage is not null).ToVisibility();
            var countsVisibility = chrome.CountsDescribeTheCanvas.ToVisibility();
            view.MeshReinforcementInfoText.Visibility = countsVisibility;
            view.MeshInfoText.Visibility = countsVisibility;
        }).DisposeWith(d);
        view.OneWayBind(vm, x => x.StrandGeometry, v => v.MeshStrandPath.Data).DisposeWith(d);
        // Strands share the reinforcement stroke thickness, so both scale together.
        view.OneWayBind(vm, x => x.Viewport.ReinforcementStrokeThickness, v => v.MeshStrandPath.StrokeThickness).DisposeWith(d);
        view.OneWayBind(vm, x => x.SectionInfo, v => v.MeshSectionInfoText.Text).DisposeWith(d);
        view.OneWayBind(vm, x => x.ReinforcementInfo, v => v.MeshReinforcementInfoText.Text).DisposeWith(d);
        view.OneWayBind(vm, x => x.MeshInfo, v => v.MeshInfoText.Text).DisposeWith(d);
        // Copy is handed the whole visualization border, overlays included, rather than the canvas
        // alone.
        MeshToolbarBinder.Bind(d, view, vm, trigger => ZoomPanelChromeBinder.CopyPreviewToClipboard(view.MeshVisualizationBorder, "Mesh", trigger));
        MeshFieldBinder.Bind(d, view, vm);
    }
}
