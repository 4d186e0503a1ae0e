using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Code-behind for the Strain &amp; Force visualization tab. Hosts the section
/// drawing, strain diagram, and force diagram, and switches their grid layout
/// between side-by-side and stacked arrangements.
/// </summary>
internal partial class StrainForceTabView : ReactiveUI.ReactiveUserControl<StrainForceDiagramViewModel>
{
    internal const string SectionNeutralAxisStroke = "SectionNeutralAxisStroke";

    /// <summary>
    /// The changed callback only runs on a real change, so the default of true depends on the XAML
    /// leaving the zoom panel and texture visible.
    /// </summary>
    public static readonly DependencyProperty HostsChromeProperty = DependencyProperty.Register(
        nameof(HostsChrome), typeof(bool), typeof(StrainForceTabView),
        new PropertyMetadata(true, OnHostsChromeChanged));

    /// <summary>
    /// ApplyLayoutMode does not run for the default false, so the XAML column widths must match the
    /// side-by-side branch exactly.
    /// </summary>
    public static readonly DependencyProperty StackedSectionProperty = DependencyProperty.Register(
        nameof(StackedSection), typeof(bool), typeof(StrainForceTabView),
        new PropertyMetadata(false, OnStackedSectionChanged));

    public StrainForceTabView()
    {
        InitializeComponent();
        ThemeRepaint.Follow(this, PaintGridPaper);
    }

    /// <summary>
    /// Whether this view shows its own zoom buttons and grid texture. When
    /// <see langword="false"/> the info chip is hidden as well, so a host that
    /// supplies its own chrome does not get it twice.
    /// </summary>
    public bool HostsChrome
    {
        get => (bool)GetValue(HostsChromeProperty);
        set => SetValue(HostsChromeProperty, value);
    }

    private static void OnHostsChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (StrainForceTabView)d;
        self.StrainForceZoomPanel.Visibility = self.HostsChrome
            ? Visibility.Visible : Visibility.Collapsed;
        // The chip is only ever collapsed here; turning chrome back on leaves its visibility as it
        // is.
        if (!self.HostsChrome)
            self.DiagramInfoChip.Visibility = Visibility.Collapsed;
        self.StrainForceGridTextureRect.Visibility = self.HostsChrome
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// When <see langword="true"/>, the section drawing takes the full width on
    /// row 0, Strain&amp;Force moves under it on row 2, and the vertical
    /// separator is replaced by a horizontal bar on row 1.
    /// </summary>
    public bool StackedSection
    {
        get => (bool)GetValue(StackedSectionProperty);
        set => SetValue(StackedSectionProperty, value);
    }

    private static void OnStackedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((StrainForceTabView)d).ApplyLayoutMode();
    }

    /// <summary>Room reserved above the strain and force diagrams for their header strip when stacked.</summary>
    internal const double StackedHeaderStripHeight = 20d;

    /// <summary>
    /// Applies row/column assignments for the two supported arrangements:
    /// section, strain and force side by side, or the section stacked above
    /// the strain and force diagrams (<see cref="StackedSection"/>).
    /// </summary>
    private void ApplyLayoutMode()
    {
        var grid = DiagramPanelGrid;
        // Rows are cleared first so repeated toggles never add up extra rows; side-by-side adds
        // none and uses the single implicit row 0.
        grid.RowDefinitions.Clear();

        if (StackedSection)
        {
            // Row 0 = fixed height for the section drawing;
            // Row 1 = Auto, sized to the horizontal separator;
            // Row 2 = * for the strain and force diagrams.
            grid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(96)});
            grid.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Star)});

            // Star split 1 : 1.25 gives strain about 44% and force about 56% of the width left
            // after the Auto separator column.
            grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = GridLength.Auto;
            grid.ColumnDefinitions[2].Width = new GridLength(1.25, GridUnitType.Star);
            grid.ColumnDefinitions[2].MinWidth = 140;
            // Columns 3 and 4 are emptied, since the force diagram moves into column 2.
            grid.ColumnDefinitions[3].Width = new GridLength(0);
            grid.ColumnDefinitions[4].Width = new GridLength(0);
            // The XAML gives column 4 a MinWidth of 150, and MinWidth overrides Width, so it must
            // be reset or the zero width would not hold.
            grid.ColumnDefinitions[4].MinWidth = 0;

            Grid.SetRow(DiagramSectionCanvas, 0);
            Grid.SetColumn(DiagramSectionCanvas, 0);
            Grid.SetColumnSpan(DiagramSectionCanvas, 3);
            DiagramSectionCanvas.Margin = new Thickness(0, 0, 0, 0);

            Grid.SetRow(DiagramHorizontalSeparator, 1);
            Grid.SetColumn(DiagramHorizontalSeparator, 0);
            Grid.SetColumnSpan(DiagramHorizontalSeparator, 3);
            DiagramHorizontalSeparator.Visibility = Visibility.Visible;
            DiagramSeparator1.Visibility = Visibility.Collapsed;

            Grid.SetRow(DiagramStrainCanvas, 2);
            Grid.SetColumn(DiagramStrainCanvas, 0);
            Grid.SetColumnSpan(DiagramStrainCanvas, 1);
            // Reserve the top strip for the header so it never overlaps the strain chart.
            DiagramStrainCanvas.Margin = new Thickness(0, StackedHeaderStripHeight, 0, 0);

            Grid.SetRow(DiagramSeparator2, 2);
            Grid.SetColumn(DiagramSeparator2, 1);

            Grid.SetRow(DiagramForceCanvas, 2);
            Grid.SetColumn(DiagramForceCanvas, 2);
            Grid.SetColumnSpan(DiagramForceCanvas, 1);
            DiagramForceCanvas.Margin = new Thickness(0, StackedHeaderStripHeight, 0, 0);

            DiagramSectionHeader.Visibility = Visibility.Collapsed;
        }
        else
        {
            grid.ColumnDefinitions[0].Width = new GridLength(1.6, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = GridLength.Auto;
            grid.ColumnDefinitions[2].Width = new GridLength(1.2, GridUnitType.Star);
            // Undoes the 140 minimum that stacked mode gave column 2.
            grid.ColumnDefinitions[2].MinWidth = 0;
            grid.ColumnDefinitions[3].Width = GridLength.Auto;
            // Star split 1.6 : 1.2 : 1.5 gives about 37%, 28% and 35% of the width left after the
            // two Auto separator columns, before the 150 minimum on force.
            grid.ColumnDefinitions[4].Width = new GridLength(1.5, GridUnitType.Star);
            grid.ColumnDefinitions[4].MinWidth = 150;

            Grid.SetRow(DiagramSectionCanvas, 0);
            Grid.SetColumn(DiagramSectionCanvas, 0);
            Grid.SetColumnSpan(DiagramSectionCanvas, 1);
            DiagramSectionCanvas.Margin = new Thickness(0, 18, 0, 0);

            DiagramHorizontalSeparator.Visibility = Visibility.Collapsed;
            DiagramSeparator1.Visibility = Visibility.Visible;
            DiagramSectionHeader.Visibility = Visibility.Visible;

            Grid.SetRow(DiagramStrainCanvas, 0);
            Grid.SetColumn(DiagramStrainCanvas, 2);
            DiagramStrainCanvas.Margin = new Thickness(0, 18, 0, 0);

            Grid.SetRow(DiagramSeparator2, 0);
            Grid.SetColumn(DiagramSeparator2, 3);

            Grid.SetRow(DiagramForceCanvas, 0);
            Grid.SetColumn(DiagramForceCanvas, 4);
            DiagramForceCanvas.Margin = new Thickness(0, 18, 0, 0);
        }

        // The cached solve belongs to the previous arrangement, so it is dropped before the
        // rebuild.
        LastDiagramSolve = null;
        StrainForceDiagramLayout.RebuildIfNeeded(this);
    }

    internal TabChrome Chrome => new(
        StrainForceBorder,
        StrainForcePanZoomContainer,
        null, null, null,
        StrainForceZoomPanel.ChromeBounds,
        StrainForcePanIndicator);

    /// <summary>
    /// The most recent diagram solve; cleared whenever the layout changes.
    /// </summary>
    internal object? LastDiagramSolve { get; set; }

    internal void Bind(CompositeDisposable d)
    {
        StrainForceTabBinder.Bind(d, this);
        StrainForceViewportBinder.Bind(d, this);
    }

    /// <summary>Theme changed — repaint tab-owned DrawingBrushes.</summary>
    private void PaintGridPaper()
    {
        var gridBrush = PreviewGridTexture.TryCreateBrush();
        // If no brush can be made, both rectangles keep their current fill.
        if (gridBrush is null)
            return;
        StrainForceGridTextureRect.Fill = gridBrush;
        // The overlay gets the same brush so the empty-state backdrop matches the grid behind it.
        StrainForceOverlayGridTextureRect.Fill = gridBrush;
    }
}
