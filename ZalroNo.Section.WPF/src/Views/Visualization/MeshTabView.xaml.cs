using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Code-behind for the Mesh tab, which draws the section's analysis mesh together with its outline,
/// reinforcement and strands.
/// </summary>
internal partial class MeshTabView : ReactiveUserControl<SectionVisualizationViewModel>
{
    /// <summary>Initializes a new instance of the <see cref="MeshTabView"/> class.</summary>
    public MeshTabView()
    {
        InitializeComponent();
        // This must follow InitializeComponent, which assigns the named elements. A visibility
        // change of any of the three overlays, or a resize of the info panel, raises
        // FitInputChanged. Resizing the toolbar card or the axis indicator does not.
        FitInputChanged = Observable.Merge(MeshTabInfoPanel.Events().IsVisibleChanged.Select(static _ => Unit.Default), MeshToolbarCard.Events().IsVisibleChanged.Select(static _ => Unit.Default), MeshAxisIndicator.Events().IsVisibleChanged.Select(static _ => Unit.Default), MeshTabInfoPanel.Events().SizeChanged.Select(static _ => Unit.Default));
    }

    /// <summary>Gets the tab's cell-layout child elements.</summary>
    internal TabChrome Chrome => new(MeshVisualizationBorder, MeshPanZoomContainer, MeshCanvas, MeshTabInfoPanel, MeshAxisIndicator, MeshToolbarCard, MeshPanIndicator);

    /// <summary>
    /// Occurs when the info panel, the toolbar card or the axis indicator changes visibility, or the info panel changes size.
    /// </summary>
    internal IObservable<Unit> FitInputChanged { get; }

    /// <summary>Initializes the tab's data bindings.</summary>
    internal void Bind(System.Reactive.Disposables.CompositeDisposable d)
    {
        // The mesh canvas is its own cached layer, so its bitmap cache follows zoom.
        PanZoomBinder.Bind(d, this, MeshCanvas, MeshZoomTransform, MeshPanTransform, (MeshCanvas, MeshBitmapCache));
        MeshTabBinder.Bind(d, this);
    }
}
