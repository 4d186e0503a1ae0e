/*
 * Groups each preview tab's border, canvases and overlay elements into one TabChrome record, then
 * gathers the four tabs' records from a SectionVisualizationView. Callers can look one up by tab
 * value, walk all four, or walk only the three tabs that share a viewport.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Views.Visualization;

internal sealed record TabChrome(
    System.Windows.Controls.Border Border,
    System.Windows.Controls.Canvas PanZoomContainer,
    System.Windows.Controls.Canvas DrawingCanvas,
    System.Windows.FrameworkElement InfoPanel,
    System.Windows.FrameworkElement AxisIndicator,
    System.Windows.FrameworkElement ZoomPanel,
    System.Windows.FrameworkElement PanIndicator);

// Bundles the four tabs' TabChrome, so no consumer holds four parallel sets of borders and overlays.
internal sealed record SectionPreviewChrome
{
    public required TabChrome Section { get; init; }
    public required TabChrome Mesh { get; init; }
    public required TabChrome Compression { get; init; }
    public required TabChrome StrainForce { get; init; }

    /// <summary>
    /// Reads each tab control's Chrome at the moment of the call.
    /// </summary>
    public static SectionPreviewChrome For(SectionVisualizationView view) => new()
    {
        Section = view.SectionTab.Chrome,
        Mesh = view.MeshTab.Chrome,
        Compression = view.CompressionTab.Chrome,
        StrainForce = view.StrainForceTab.Chrome,
    };

    /// <summary>
    /// Maps each of the four SectionPreviewTab values to the matching record.
    /// </summary>
    public TabChrome For(SectionPreviewTab tab) => tab switch
    {
        SectionPreviewTab.Section => this.Section,
        SectionPreviewTab.Mesh => Mesh,
        SectionPreviewTab.Compression => Compression,
        SectionPreviewTab.StrainForce => StrainForce,
    };

    public IEnumerable<TabChrome> All => [this.Section, Mesh, Compression, StrainForce];

    /// <summary>
    /// Leaves out StrainForce, which is not among the tabs that share a viewport.
    /// </summary>
    public IEnumerable<TabChrome> SharedViewportTabs => [this.Section, Mesh, Compression];
}
