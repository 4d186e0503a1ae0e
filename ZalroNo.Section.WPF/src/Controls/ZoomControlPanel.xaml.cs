/*
 * Provides the section viewport's camera toolbar: it holds bindable size, zoom and visibility
 * flags for the host to set, and turns clicks on its buttons and on its overflow copies into
 * public events without acting on any of them itself. Several display toggles bind two-way by
 * default, so a host binding with no explicit mode receives the user's toggle changes. The card's
 * width is capped at ContainerWidth minus CaptionReserveWidth, and the cap is recomputed whenever
 * either of those changes. Requests from the embedded zoom picker go out as ZoomScaleRequested,
 * and its fit request reuses ZoomExtentsClicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Camera toolbar for the section viewport. It only raises events; the host
/// owns zoom, command routing, persistence, and popout behavior.
/// </summary>
public partial class ZoomControlPanel : System.Windows.Controls.UserControl
{
    /// <summary>Section model width.</summary>
    public static readonly DependencyProperty SectionWidthProperty =
        DependencyProperty.Register(nameof(SectionWidth), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(0.0));

    /// <summary>Section model height.</summary>
    public static readonly DependencyProperty SectionHeightProperty =
        DependencyProperty.Register(nameof(SectionHeight), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(0.0));

    /// <summary>Current camera magnification as a fraction (1.25 = 125%).</summary>
    public static readonly DependencyProperty ZoomScaleProperty =
        DependencyProperty.Register(nameof(ZoomScale), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(1.0));

    /// <summary>Whether auto-zoom is on.</summary>
    public static readonly DependencyProperty IsAutoZoomEnabledProperty =
        DependencyProperty.Register(nameof(IsAutoZoomEnabled), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Whether the zoom in / zoom out buttons are shown.</summary>
    public static readonly DependencyProperty ShowZoomButtonsProperty =
        DependencyProperty.Register(nameof(ShowZoomButtons), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(true));

    /// <summary>Whether the auto-zoom toggle is shown.</summary>
    public static readonly DependencyProperty ShowAutoZoomToggleProperty =
        DependencyProperty.Register(nameof(ShowAutoZoomToggle), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(true));

    /// <summary>Whether zoom at least one rung in either direction is legal.</summary>
    public static readonly DependencyProperty IsZoomEnabledProperty =
        DependencyProperty.Register(nameof(IsZoomEnabled), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(true));

    /// <summary>Whether Zoom Extents / Fit is legal.</summary>
    public static readonly DependencyProperty IsFitEnabledProperty =
        DependencyProperty.Register(nameof(IsFitEnabled), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(true));

    /// <summary>Whether the measurement-mode Ruler affordance is shown.</summary>
    public static readonly DependencyProperty ShowRulerButtonProperty =
        DependencyProperty.Register(nameof(ShowRulerButton), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Whether dimensions are shown.</summary>
    public static readonly DependencyProperty ShowDimensionsProperty =
        DependencyProperty.Register(nameof(ShowDimensions), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Whether the indicator toggle is shown.</summary>
    public static readonly DependencyProperty ShowIndicatorButtonProperty =
        DependencyProperty.Register(nameof(ShowIndicatorButton), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Centroid (CG) indicator.</summary>
    public static readonly DependencyProperty ShowCGProperty =
        DependencyProperty.Register(nameof(ShowCG), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Elastic-centroid (EC) indicator.</summary>
    public static readonly DependencyProperty ShowECProperty =
        DependencyProperty.Register(nameof(ShowEC), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Whether the geometric origin axes toggle is shown.</summary>
    public static readonly DependencyProperty ShowOriginAxesButtonProperty =
        DependencyProperty.Register(nameof(ShowOriginAxesButton), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Geometric origin axes.</summary>
    public static readonly DependencyProperty ShowOriginAxesProperty =
        DependencyProperty.Register(nameof(ShowOriginAxes), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Whether the applied-moment-axis toggle is shown.</summary>
    public static readonly DependencyProperty ShowAppliedMomentAxisButtonProperty =
        DependencyProperty.Register(nameof(ShowAppliedMomentAxisButton), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Applied-moment axis.</summary>
    public static readonly DependencyProperty ShowAppliedMomentAxisProperty =
        DependencyProperty.Register(nameof(ShowAppliedMomentAxis), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Whether the force-arrow toggle is shown.</summary>
    public static readonly DependencyProperty ShowForceArrowsButtonProperty =
        DependencyProperty.Register(nameof(ShowForceArrowsButton), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Applied-load force arrows.</summary>
    public static readonly DependencyProperty ShowForceArrowsProperty =
        DependencyProperty.Register(nameof(ShowForceArrows), typeof(bool), typeof(ZoomControlPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>Hosting container's width.</summary>
    public static readonly DependencyProperty ContainerWidthProperty =
        DependencyProperty.Register(nameof(ContainerWidth), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(0.0, OnCardWidthBudgetChanged));

    /// <summary>Whether the panel is docked.</summary>
    public static readonly DependencyProperty IsDockedProperty =
        DependencyProperty.Register(nameof(IsDocked), typeof(bool), typeof(ZoomControlPanel), new PropertyMetadata(false));

    /// <summary>Width kept free of the card for the caption.</summary>
    public static readonly DependencyProperty CaptionReserveWidthProperty =
        DependencyProperty.Register(nameof(CaptionReserveWidth), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(140.0, OnCardWidthBudgetChanged));

    /// <summary>Hosting container's height.</summary>
    public static readonly DependencyProperty ContainerHeightProperty =
        DependencyProperty.Register(nameof(ContainerHeight), typeof(double), typeof(ZoomControlPanel), new PropertyMetadata(0.0));

    /// <summary>
    /// Plain wrapper over SectionWidthProperty. It defaults to 0.0 until the host supplies the
    /// model size, and setting it does not affect the card width budget.
    /// </summary>
    public double SectionWidth
    {
        get => (double)GetValue(SectionWidthProperty);
        set => SetValue(SectionWidthProperty, value);
    }

    public double SectionHeight
    {
        get => (double)GetValue(SectionHeightProperty);
        set => SetValue(SectionHeightProperty, value);
    }

    /// <summary>
    /// Defaults to false. It has no change callback, so setting it only updates whatever the XAML
    /// binds to it.
    /// </summary>
    public bool IsDocked
    {
        get => (bool)GetValue(IsDockedProperty);
        set => SetValue(IsDockedProperty, value);
    }

    /// <summary>
    /// Setting this reruns OnCardWidthBudgetChanged, so the card's MaxWidth drops by the reserve at
    /// once. It defaults to 140 when left unset.
    /// </summary>
    public double CaptionReserveWidth
    {
        get => (double)GetValue(CaptionReserveWidthProperty);
        set => SetValue(CaptionReserveWidthProperty, value);
    }

    /// <summary>
    /// Nothing in this class writes ZoomScale. Zoom buttons and the picker only raise events, and
    /// the displayed value changes only when the host sets this property.
    /// </summary>
    public double ZoomScale
    {
        get => (double)GetValue(ZoomScaleProperty);
        set => SetValue(ZoomScaleProperty, value);
    }

    /// <summary>
    /// Bound two-way by default, so a binding with no Mode writes toggle changes back to its
    /// source. The toggle's Click event also raises AutoZoomToggled.
    /// </summary>
    public bool IsAutoZoomEnabled
    {
        get => (bool)GetValue(IsAutoZoomEnabledProperty);
        set => SetValue(IsAutoZoomEnabledProperty, value);
    }

    /// <summary>
    /// Visibility flag only, default true. Hiding the buttons does not disconnect their Click
    /// handlers.
    /// </summary>
    public bool ShowZoomButtons
    {
        get => (bool)GetValue(ShowZoomButtonsProperty);
        set => SetValue(ShowZoomButtonsProperty, value);
    }

    public bool ShowAutoZoomToggle
    {
        get => (bool)GetValue(ShowAutoZoomToggleProperty);
        set => SetValue(ShowAutoZoomToggleProperty, value);
    }

    /// <summary>
    /// Defaults to true. The host must clear it when it cannot zoom a rung either way, because the
    /// panel does not work this out from ZoomScale itself.
    /// </summary>
    public bool IsZoomEnabled
    {
        get => (bool)GetValue(IsZoomEnabledProperty);
        set => SetValue(IsZoomEnabledProperty, value);
    }

    public bool IsFitEnabled
    {
        get => (bool)GetValue(IsFitEnabledProperty);
        set => SetValue(IsFitEnabledProperty, value);
    }

    public bool ShowRulerButton
    {
        get => (bool)GetValue(ShowRulerButtonProperty);
        set => SetValue(ShowRulerButtonProperty, value);
    }

    /// <summary>
    /// Bound two-way by default with a default of true, so dimensions start shown unless the host
    /// binds or sets otherwise.
    /// </summary>
    public bool ShowDimensions
    {
        get => (bool)GetValue(ShowDimensionsProperty);
        set => SetValue(ShowDimensionsProperty, value);
    }

    public bool ShowIndicatorButton
    {
        get => (bool)GetValue(ShowIndicatorButtonProperty);
        set => SetValue(ShowIndicatorButtonProperty, value);
    }

    /// <summary>
    /// Bound two-way by default; CG starts shown, while EC below starts hidden.
    /// </summary>
    public bool ShowCG
    {
        get => (bool)GetValue(ShowCGProperty);
        set => SetValue(ShowCGProperty, value);
    }

    public bool ShowEC
    {
        get => (bool)GetValue(ShowECProperty);
        set => SetValue(ShowECProperty, value);
    }

    public bool ShowOriginAxesButton
    {
        get => (bool)GetValue(ShowOriginAxesButtonProperty);
        set => SetValue(ShowOriginAxesButtonProperty, value);
    }

    /// <summary>
    /// Bound two-way by default and starts true, even though its toolbar button
    /// (ShowOriginAxesButton) starts hidden.
    /// </summary>
    public bool ShowOriginAxes
    {
        get => (bool)GetValue(ShowOriginAxesProperty);
        set => SetValue(ShowOriginAxesProperty, value);
    }

    public bool ShowAppliedMomentAxisButton
    {
        get => (bool)GetValue(ShowAppliedMomentAxisButtonProperty);
        set => SetValue(ShowAppliedMomentAxisButtonProperty, value);
    }

    public bool ShowAppliedMomentAxis
    {
        get => (bool)GetValue(ShowAppliedMomentAxisProperty);
        set => SetValue(ShowAppliedMomentAxisProperty, value);
    }

    public bool ShowForceArrowsButton
    {
        get => (bool)GetValue(ShowForceArrowsButtonProperty);
        set => SetValue(ShowForceArrowsButtonProperty, value);
    }

    /// <summary>
    /// Bound two-way by default and starts false. The toggle's click is also raised as
    /// ForceArrowsToggled.
    /// </summary>
    public bool ShowForceArrows
    {
        get => (bool)GetValue(ShowForceArrowsProperty);
        set => SetValue(ShowForceArrowsProperty, value);
    }

    /// <summary>
    /// Changing this recomputes the card's MaxWidth. Leaving it at the 0.0 default keeps the card
    /// at zero width.
    /// </summary>
    public double ContainerWidth
    {
        get => (double)GetValue(ContainerWidthProperty);
        set => SetValue(ContainerWidthProperty, value);
    }

    /// <summary>
    /// Unlike ContainerWidth, this has no change callback, so it never affects the card width.
    /// </summary>
    public double ContainerHeight
    {
        get => (double)GetValue(ContainerHeightProperty);
        set => SetValue(ContainerHeightProperty, value);
    }

    /// <summary>Fires when Zoom In / Zoom Out is pressed.</summary>
    public event RoutedEventHandler? ZoomInClicked;
    /// <summary>
    /// Raised only by ZoomOutButton, with the same event args that button produced.
    /// </summary>
    public event RoutedEventHandler? ZoomOutClicked;

    /// <summary>Fires when Zoom Extents / Fit is pressed.</summary>
    public event RoutedEventHandler? ZoomExtentsClicked;
    /// <summary>Fires when the auto-zoom toggle is pressed.</summary>
    public event RoutedEventHandler? AutoZoomToggled;
    /// <summary>
    /// Raised by both CopyButton and OverflowCopyButton, so the host cannot tell the two sources
    /// apart by handler alone.
    /// </summary>
    public event RoutedEventHandler? CopyClicked;
    /// <summary>
    /// Raised by both PopOutButton and OverflowPopOutButton.
    /// </summary>
    public event RoutedEventHandler? PopOutClicked;

    /// <summary>Fires when measurement mode is toggled.</summary>
    public event RoutedEventHandler? RulerToggled;

    /// <summary>Fires when the toolbar asks for a user-selected absolute magnification.</summary>
    public event EventHandler<double>? ZoomScaleRequested;

    /// <summary>
    /// Raised by ForceArrowsToggle and OverflowForceArrowsCheck.
    /// </summary>
    public event RoutedEventHandler? ForceArrowsToggled;

    /// <summary>The rendered card of the toolbar.</summary>
    public FrameworkElement ChromeBounds => Card;

    /// <summary>
    /// Only wires events and sets the initial width cap; it sets no zoom or visibility state.
    /// </summary>
    public ZoomControlPanel()
    {
        // Must run before anything else here, because Card and the named buttons exist only after
        // the XAML is loaded.
        InitializeComponent();
        // Container width unknown until it is set: no toolbar chrome.
        Card.MaxWidth = 0;

        // Each lambda re-raises with this panel as the sender but passes the button's original
        // RoutedEventArgs through, so OriginalSource still identifies the clicked element.
        ZoomInButton.Click += (_, e) => ZoomInClicked?.Invoke(this, e);
        ZoomOutButton.Click += (_, e) => ZoomOutClicked?.Invoke(this, e);
        ZoomExtentsButton.Click += (_, e) => ZoomExtentsClicked?.Invoke(this, e);
        // The overflow copies feed the same events as the main buttons, so host handlers behave
        // the same whichever one is clicked.
        OverflowZoomExtentsButton.Click += (_, e) => ZoomExtentsClicked?.Invoke(this, e);
        AutoZoomToggle.Click += (_, e) => AutoZoomToggled?.Invoke(this, e);
        OverflowAutoZoomToggle.Click += (_, e) => AutoZoomToggled?.Invoke(this, e);
        CopyButton.Click += (_, e) => CopyClicked?.Invoke(this, e);
        OverflowCopyButton.Click += (_, e) => CopyClicked?.Invoke(this, e);
        PopOutButton.Click += (_, e) => PopOutClicked?.Invoke(this, e);
        OverflowPopOutButton.Click += (_, e) => PopOutClicked?.Invoke(this, e);
        RulerToggle.Click += (_, e) => RulerToggled?.Invoke(this, e);
        OverflowDimensionsCheck.Click += (_, e) => RulerToggled?.Invoke(this, e);
        ForceArrowsToggle.Click += (_, e) => ForceArrowsToggled?.Invoke(this, e);
        OverflowForceArrowsCheck.Click += (_, e) => ForceArrowsToggled?.Invoke(this, e);

        // The picker passes an absolute fraction (for example 1.5 for 150%), and this line
        // forwards it unchanged.
        ZoomPicker.ZoomRequested += (_, scale) => ZoomScaleRequested?.Invoke(this, scale);
        // A fit chosen in the picker is reported as ZoomExtentsClicked, so the host handles
        // extents through one event whichever control asked for it.
        ZoomPicker.FitRequested += (_, e) => ZoomExtentsClicked?.Invoke(this, e);
    }

    /// <summary>
    /// Registered as the change callback of both ContainerWidthProperty and
    /// CaptionReserveWidthProperty, so either change recomputes the cap from both current values.
    /// </summary>
    private static void OnCardWidthBudgetChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // The cast holds because only properties owned by ZoomControlPanel register this callback.
        var self = (ZoomControlPanel)d;
        // With ContainerWidth 500 and the default reserve of 140, MaxWidth becomes 360. With
        // ContainerWidth 100, the difference of -40 is clamped to 0, which collapses the card
        // instead of passing a negative MaxWidth.
        self.Card.MaxWidth = Math.Max(0.0, self.ContainerWidth - self.CaptionReserveWidth);
    }
}
