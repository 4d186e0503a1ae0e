using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Visualization;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>Cross-section panel: the design-check rows and the section diagram, stacked on a narrow panel
/// and side by side once there is room for both, each region keeping its own scroller.</summary>
public partial class SectionPanelView
{
    private const double StrainLineThickness = 1.5;

    private const double MinWholeWordNameWidth = 104;

    private const double ScrollBarReserve = 18;

    internal const double MinChecksColumnWidth = 378;

    internal const double MinSectionColumnWidth = 350;

    internal const double ColumnSplitterWidth = 2;
    /// <summary>
    /// 378 + 2 + 350 = 730, so the panel goes side by side from an ActualWidth of 730 and stays
    /// stacked below it.
    /// </summary>
    internal const double SideBySideThreshold = MinChecksColumnWidth + ColumnSplitterWidth + MinSectionColumnWidth;

    private const double StackedChecksMinHeight = 140;
    private const double StackedSectionMinHeight = 240;

    private System.Reactive.Disposables.CompositeDisposable? _bindings;

    /// <summary>
    /// Set by every ApplySplitLayout. UpdateLayoutForSize compares against it so the grid is
    /// rebuilt only when the orientation flips, not on every resize.
    /// </summary>
    private bool? _isSideBySide;

    /// <summary>Where the sash last sat on each orientation, the width split side by side and the height
    /// split stacked, so a window crossing SideBySideThreshold hands the engineer back the layout they had
    /// instead of snapping the split to its defaults.</summary>
    private GridLength _stackedChecksHeight = new(0.42, GridUnitType.Star);
    private GridLength _stackedSectionHeight = new(0.58, GridUnitType.Star);
    private GridLength _sideBySideChecksWidth = new(1, GridUnitType.Star);
    private GridLength _sideBySideSectionWidth = new(1.05, GridUnitType.Star);

    public SectionPanelView()
    {
        InitializeComponent();
        // Builds the stacked grid up front so the split rows exist before the first measured width
        // decides the real orientation.
        ApplySplitLayout(false);
        Loaded += (_, _) =>
        {
            Bind();
            UpdateLayoutForSize();
        };
        SizeChanged += (_, e) =>
        {
            if (e.WidthChanged || e.HeightChanged)
                UpdateLayoutForSize();
        };
        Unloaded += (_, _) => Unbind();
        DataContextChanged += (_, _) =>
        {
            // A context change before Loaded is left to the Bind in Loaded. Unbind must run first
            // because Bind returns early while _bindings is set.
            if (!IsLoaded)
                return;
            Unbind();
            Bind();
        };
    }

    /// <summary>Dresses the strain/stress diagram for this panel: a labelled stress axis, themed strain
    /// profile and outline strokes, the compression-zone and hatch rectangles hidden.</summary>
    internal static void Dress(StrainForceTabView view)
    {
        view.DiagramForceHeader.Text = "σ, MPa, tension +";
        view.DiagCompressionZone.Visibility = System.Windows.Visibility.Collapsed;
        view.DiagCompressionHatch.Visibility = System.Windows.Visibility.Collapsed;

        view.DiagNALabelText.FontStyle = System.Windows.FontStyles.Normal;
        CanvasRuns.Follow(view.DiagNALabelText);
        view.StrainLine.StrokeThickness = StrainLineThickness;
        // A null dash array draws the zero line solid.
        view.StrainZeroLine.StrokeDashArray = null;
        view.StrainZeroLine.StrokeThickness = 1;
        // Resource references follow a theme switch, where an assigned brush would not.
        view.StrainZeroLine.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "TextFillColorSecondaryBrush");

        view.StrainProfile.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "TextFillColorSecondaryBrush");
        view.StrainLine.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "TextFillColorSecondaryBrush");
        view.StressBlockOutline.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "TextFillColorSecondaryBrush");
        view.DiagUncutOutline.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "TextFillColorTertiaryBrush");
        // The fill is only set when the tertiary brush resolves. It is built once from the brushes
        // found now, so unlike the strokes above it is a plain value.
        if (view.TryFindResource("TextFillColorTertiaryBrush") is System.Windows.Media.Brush tertiary)
            view.DiagUncutOutline.Fill = MemberPlanView.RemovedPattern(view.TryFindResource("CardBackgroundFillColorDefaultBrush") as System.Windows.Media.Brush, tertiary);
    }

    /// <summary>Draws the strain+stress diagram and names the strain header after whether the strain
    /// includes creep and shrinkage.</summary>
    internal static void Draw(StrainForceTabView view, StrainForceDiagramViewModel diagram, StrainForceDiagramData? plane)
    {
        diagram.State = Of(plane);
        // Only a non-null plane with the flag false reads "Elastic"; a null plane also gets the
        // "Total" header.
        view.DiagramStrainHeader.Text = plane is { StrainIncludesCreepAndShrinkage: false }
            ? "Elastic ε, ‰, tension +"
            : "Total ε, ‰, tension +";
    }

    /// <summary>The diagram's state: Drawn when the solve closed, Withheld otherwise.</summary>
    internal static ZalroNo.Section.Core.Visualization.StrainForce.StrainForceDiagramState Of(StrainForceDiagramData? plane)
        => plane is null
            ? new ZalroNo.Section.Core.Visualization.StrainForce.StrainForceDiagramState.Withheld("This stage did not solve, so there is no strain and stress to draw.")
            : new ZalroNo.Section.Core.Visualization.StrainForce.StrainForceDiagramState.Drawn(plane);

    /// <summary>Brings the not-checked fold into view whenever the view model opens it.</summary>
    private void Bind()
    {
        if (_bindings is not null) return;
        // Created even when the context is not a SectionPanelViewModel, so a repeat Bind stays a
        // no-op until Unbind clears it.
        _bindings = new System.Reactive.Disposables.CompositeDisposable();
        if (DataContext is not SectionPanelViewModel vm) return;

        // Skip(1) drops the first value emitted, so only a later opening scrolls. ContextIdle
        // defers the scroll until after layout, so BringIntoView sees the opened fold at its size.
        RefusedEditBinding.WhenAnyValue(vm, x => x.IsNotCheckedOpen)
            .Skip(1)
            .Where(open => open)
            .Subscribe(_ => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                () => SectionNotChecked.BringIntoView()))
            .DisposeWith(_bindings);
    }

    private void Unbind()
    {
        _bindings?.Dispose();
        _bindings = null;
    }

    /// <summary>Stacks the checks above the section on a narrow panel and seats them side by side once
    /// there is room for both, letting each scroller handle any leftover overflow.</summary>
    private void UpdateLayoutForSize()
    {
        // ActualWidth is 0 before the first layout pass, and judging on it would always pick
        // stacked.
        if (ActualWidth <= 0) return;

        var sideBySide = ActualWidth >= SideBySideThreshold;
        if (_isSideBySide != sideBySide)
            ApplySplitLayout(sideBySide);
        // The rows exist only in the stacked layout.
        if (!sideBySide && SplitHost.RowDefinitions.Count >= 3)
        {
            // The minimums shrink to 40% and 55% of the free height, so together they never exceed
            // it. With 300 high and a 40 header: 258 free, minimums 103 and 141 rather than 140
            // and 240.
            var available = Math.Max(0, ActualHeight - SectionHeader.ActualHeight - 2);
            SplitHost.RowDefinitions[0].MinHeight = Math.Floor(Math.Min(StackedChecksMinHeight, available * 0.40));
            SplitHost.RowDefinitions[2].MinHeight = Math.Floor(Math.Min(StackedSectionMinHeight, available * 0.55));
        }

        AdaptDiagramHeight(sideBySide);
    }

    /// <summary>Rebuilds the split grid for the two arrangements: the checks and the cross-section
    /// side by side with a draggable divider between them once the panel is wide enough to hold both,
    /// stacked top over bottom with a draggable divider between them when it is not.</summary>
    private void ApplySplitLayout(bool sideBySide)
    {
        _isSideBySide = sideBySide;
        // Both collections are cleared, and each element below gets both its row and its column,
        // so nothing from the other orientation lingers.
        SplitHost.RowDefinitions.Clear();
        SplitHost.ColumnDefinitions.Clear();

        if (sideBySide)
        {
            SplitHost.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = _sideBySideChecksWidth,
                MinWidth = MinChecksColumnWidth,
            });
            // The Auto track takes the divider's own width.
            SplitHost.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            SplitHost.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = _sideBySideSectionWidth,
                MinWidth = MinSectionColumnWidth,
            });
            Grid.SetRow(PanelScroller, 0);
            Grid.SetColumn(PanelScroller, 0);
            Grid.SetRow(ColumnSplitDivider, 0);
            Grid.SetColumn(ColumnSplitDivider, 1);
            ColumnSplitDivider.Visibility = Visibility.Visible;
            RowSplitDivider.Visibility = Visibility.Collapsed;
            Grid.SetRow(SectionContent, 0);
            Grid.SetColumn(SectionContent, 2);
        }
        else
        {
            SplitHost.RowDefinitions.Add(new RowDefinition { Height = _stackedChecksHeight });
            SplitHost.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SplitHost.RowDefinitions.Add(new RowDefinition { Height = _stackedSectionHeight });
            Grid.SetRow(PanelScroller, 0);
            Grid.SetColumn(PanelScroller, 0);
            Grid.SetRow(RowSplitDivider, 1);
            Grid.SetColumn(RowSplitDivider, 0);
            RowSplitDivider.Visibility = Visibility.Visible;
            ColumnSplitDivider.Visibility = Visibility.Collapsed;
            Grid.SetRow(SectionContent, 2);
            Grid.SetColumn(SectionContent, 0);
        }

        SplitHost.InvalidateMeasure();
    }

    /// <summary>Remembers whichever split the engineer just set, so a later threshold crossing restores it
    /// instead of landing on the pane defaults. Columns 0 and 2 are the panes, 1 the divider between them;
    /// rows 0 and 2 are the panes, 1 the divider.</summary>
    private void OnSplitDragged(object sender, DragCompletedEventArgs e)
    {
        // Stores whatever lengths the drag left, so ApplySplitLayout restores them on the next
        // rebuild of this orientation.
        if (_isSideBySide == true && SplitHost.ColumnDefinitions.Count >= 3)
        {
            _sideBySideChecksWidth = SplitHost.ColumnDefinitions[0].Width;
            _sideBySideSectionWidth = SplitHost.ColumnDefinitions[2].Width;
        }
        else if (_isSideBySide == false && SplitHost.RowDefinitions.Count >= 3)
        {
            _stackedChecksHeight = SplitHost.RowDefinitions[0].Height;
            _stackedSectionHeight = SplitHost.RowDefinitions[2].Height;
        }
    }

    private void AdaptDiagramHeight(bool sideBySide)
    {
        if (ActualHeight <= 0) return;

        // From 760 high the diagram grows: 300 rather than 252 side by side, 256 rather than 204
        // stacked.
        var tall = ActualHeight >= 760;
        SectionContent.DiagramHeight = sideBySide
            ? (tall ? 300 : 252)
            : (tall ? 256 : 204);
    }
}
