using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveMarbles.ObservableEvents;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Views.Visualization;
using ZalroNo.Section.WPF.Windows;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The section block: the section drawing, the strain and stress plane, and
/// the property values, laid out in several columns when the block is wide
/// enough and in a single column otherwise.
/// </summary>
public partial class SectionBlockContentView : UserControl
{
    /// <summary>
    /// Minimum block width for the multi-column layout when there are no composite values.
    /// </summary>
    internal const double TwoColumnPropertiesMinWidth = 384;

    /// <summary>
    /// With composite values the property rows carry extra columns, so the
    /// multi-column layout needs a wider block.
    /// </summary>
    internal const double ThreeColumnPropertiesMinWidth = 440;

    public static readonly DependencyProperty DiagramHeightProperty = DependencyProperty.Register(
        nameof(DiagramHeight), typeof(double), typeof(SectionBlockContentView),
        new PropertyMetadata(240.0, OnDiagramHeightChanged));

    /// <summary>The stress plane resources and the theme brushes that paint them.</summary>
    private static readonly (string Key, string Resource)[] HouseInks =
    [
        ("NeutralAxisStroke", "TextFillColorSecondaryBrush"),
        ("SectionNeutralAxisStroke", "TextFillColorSecondaryBrush"),
        ("StrandFillBrush", "TextFillColorPrimaryBrush"),
        ("StrandLabelTextBrush", "TextFillColorPrimaryBrush"),
        ("DiagramStrainFillBrush", "CurveAreaFillBrush"),
    ];

    /// <summary>
    /// Replacements for some of those resources, used in dark themes only.
    /// </summary>
    private static readonly (string Key, string Resource)[] DarkSolidInks =
    [
        ("StrandFillBrush", "SectionStrokeBrush"),
        ("SectionNeutralAxisStroke", "SectionStrokeBrush"),
    ];

    private CompositeDisposable? _bindings;

    /// <summary>The stress plane window while it is shown, so one opening
    /// panel cannot stack a second copy.</summary>
    private StressPlaneWindow? _poppedOut;

    /// <summary>
    /// One diagram view model lives as long as the view and survives rebinding; it starts from an
    /// empty plane.
    /// </summary>
    private readonly StrainForceDiagramViewModel _diagram = new(new(), SectionPanelView.Of(null));

    public SectionBlockContentView()
    {
        InitializeComponent();
        StressPlaneView.ViewModel = _diagram;
        ApplyDiagramHeight();
        PaintHouseInks();

        ThemeRepaint.Follow(this, PaintHouseInks);

        Loaded += (_, _) =>
        {
            Bind();
            UpdatePropertiesForm();
        };
        SizeChanged += (_, e) =>
        {
            if (e.WidthChanged)
                UpdatePropertiesForm();
        };
        Unloaded += (_, _) => Unbind();
        DataContextChanged += (_, _) =>
        {
            // Before loading, the Loaded handler binds to whatever DataContext is current, so this
            // handler only rebinds a view that is already loaded.
            if (!IsLoaded)
                return;
            // The subscriptions capture the old panel, so they are dropped before binding to the
            // new one.
            Unbind();
            Bind();
            UpdatePropertiesForm();
        };
    }

    public double DiagramHeight
    {
        get => (double)GetValue(DiagramHeightProperty);
        set => SetValue(DiagramHeightProperty, value);
    }

    private static void OnDiagramHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((SectionBlockContentView)d).ApplyDiagramHeight();

    private void ApplyDiagramHeight() => DiagramFrame.Height = DiagramHeight;

    private void UpdatePropertiesForm()
    {
        // Before the first layout the width is 0, which would pick the single column; the current
        // layout is kept until a real width arrives.
        if (ActualWidth <= 0)
            return;
        var composite = DataContext is SectionPanelViewModel panel && panel.HasCompositeValues;
        // At a width of 400, a composite panel gets a single column (below 440) and a plain one
        // gets several columns (at least 384).
        var multiColumn = ActualWidth >= (composite ? ThreeColumnPropertiesMinWidth : TwoColumnPropertiesMinWidth);
        MultiColumnValuesBlock.Visibility = multiColumn ? Visibility.Visible : Visibility.Collapsed;
        SingleColumnValuesBlock.Visibility = multiColumn ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Paint the stress plane's resources from the current theme. Run on
    /// construction and again on every theme switch.
    /// </summary>
    private void PaintHouseInks()
    {
        // In dark themes the dark rows replace the house rows with the same key, so each resource
        // key is written only once, with its dark brush.
        var rows = AccentRamp.IsDark
            ? [
                .. HouseInks.Where(ink => !DarkSolidInks.Any(dark => dark.Key == ink.Key)),
                .. DarkSolidInks,
              ]
            : HouseInks;
        foreach (var (key, resource) in rows)
            StressPlaneView.Resources[key] = TryFindResource(resource);

        DressClean(StressPlaneView);
    }

    /// <summary>
    /// Dress the drawing like the section panel, with the stress axis title
    /// shown without its sign.
    /// </summary>
    private static void DressClean(StrainForceTabView view)
    {
        SectionPanelView.Dress(view);
        view.DiagramForceHeader.Text = SectionPanelCopy.WithoutSign("σ, MPa, tension +");
    }

    /// <summary>
    /// Show the plane and set the axis titles; the strain title depends on
    /// whether creep and shrinkage are included.
    /// </summary>
    private static void DrawClean(StrainForceTabView view, StrainForceDiagramViewModel diagram,
        StrainForceDiagramData? plane)
    {
        diagram.State = SectionPanelView.Of(plane);
        // A null plane also fails this pattern, so it gets the total strain title.
        var style = plane is { StrainIncludesCreepAndShrinkage: false }
            ? "Elastic ε, ‰, tension +"
            : "Total ε, ‰, tension +";
        view.DiagramStrainHeader.Text = SectionPanelCopy.WithoutSign(style);
        view.DiagramForceHeader.Text = SectionPanelCopy.WithoutSign("σ, MPa, tension +");
    }

    private void Bind()
    {
        // Loaded and DataContextChanged can both call Bind; an existing set of subscriptions is
        // kept rather than doubled.
        if (_bindings is not null)
            return;
        var bindings = new CompositeDisposable();

        StressPlaneView.Bind(bindings);

        // A drawing tucked exactly into its view has no away left to go.
        _diagram.StrainForceViewport
            .WhenAnyValue(x => x.CanFit)
            .Subscribe(canFit => FitFigureButton.Visibility = canFit ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(bindings);

        // Without a panel only the viewport subscriptions are kept, and they are still stored so
        // Unbind disposes them.
        if (DataContext is not SectionPanelViewModel panel)
        {
            _bindings = bindings;
            return;
        }

        PropertyColumnChoice.Events().UserSelectionChanged
            .Subscribe(selected =>
            {
                // A null selection leaves the panel's column unchanged.
                if (selected is { } mode)
                    panel.SelectPropertyColumn(mode);
            })
            .DisposeWith(bindings);

        panel.WhenAnyValue(x => x.StressPlane)
            .Subscribe(plane =>
            {
                DrawClean(StressPlaneView, _diagram, plane);
                // The section thumbnail stands in for the plane only while there is no plane to
                // draw.
                SectionThumbnail.Visibility = plane is null ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(bindings);

        panel.WhenAnyValue(x => x.HasCompositeValues)
            .Subscribe(_ => UpdatePropertiesForm())
            .DisposeWith(bindings);

        _diagram.PopOutRequested
            .Subscribe(_ => PopOut(panel))
            .DisposeWith(bindings);

        _bindings = bindings;
    }

    private void Unbind()
    {
        _bindings?.Dispose();
        _bindings = null;
    }

    /// <summary>
    /// Execute only runs the command once it is subscribed.
    /// </summary>
    private void OnFitFigure(object sender, RoutedEventArgs e) => _diagram.StrainForceViewport.FitCommand.Execute().Subscribe();

    private void OnCopyFigure(object sender, RoutedEventArgs e)
        => ZoomPanelChromeBinder.CopyPreviewToClipboard(StressPlaneView.StrainForceBorder, "Strain and stress", CopyFigureButton);

    private void OnOpenFigure(object sender, RoutedEventArgs e) => _diagram.RequestPopOut();

    /// <summary>
    /// Show the strain and stress figure in its own window, owned by this
    /// view's window; an open one is activated instead.
    /// </summary>
    private void PopOut(SectionPanelViewModel panel)
    {
        if (_poppedOut is { } existing)
        {
            existing.Activate();
            return;
        }

        var owner = Window.GetWindow(this);
        var window = new StressPlaneWindow(panel) { Owner = owner };
        // Clearing the field lets the next Open create a new window after this one is closed.
        window.Closed += (_, _) => _poppedOut = null;
        _poppedOut = window;
        window.Show();
    }
}
