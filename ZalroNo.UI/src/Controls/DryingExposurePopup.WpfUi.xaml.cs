/*
 * Hosts the drying-exposure editor: a mode selector, four side checkboxes with their lengths, and
 * a manual perimeter box, all kept in step with the Settings and Sides properties. Changes to
 * either property flow through RefreshControls, which writes every control while the
 * _isUpdatingFromDp flag is set, so the control handlers ignore those writes. User edits go the
 * other way: each handler builds a new settings record with a `with` copy and hands it to Push.
 * Push stores the record back into Settings and raises SettingsChanged. Nothing is drawn from the
 * properties until the control is loaded; OnLoaded catches up with one refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using Wpf.Ui.Controls;

namespace ZalroNo.UI.Controls;

public partial class DryingExposurePopup : UserControl
{
    /// <summary>
    /// Binds two-way by default, so each Push also writes the new record back to a bound source.
    /// When nothing is set, the default is DryingExposureSettings.Default.
    /// </summary>
    public static readonly DependencyProperty SettingsProperty =
        DependencyProperty.Register(
            nameof(Settings),
            typeof(DryingExposureSettings),
            typeof(DryingExposurePopup),
            new FrameworkPropertyMetadata(
                DryingExposureSettings.Default,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSettingsChanged));

    /// <summary>
    /// Supplies the per-side lengths. When it is null, RefreshControls treats every side as zero
    /// length and disables all four checkboxes.
    /// </summary>
    public static readonly DependencyProperty SidesProperty =
        DependencyProperty.Register(
            nameof(Sides),
            typeof(IPerimeterByExposedSide),
            typeof(DryingExposurePopup),
            new FrameworkPropertyMetadata(null, OnSidesChanged));

    /// <summary>
    /// Bubbles, so an ancestor can listen for edits without binding Settings. It is raised only by
    /// Push, after Settings has already been replaced.
    /// </summary>
    public static readonly RoutedEvent SettingsChangedEvent =
        EventManager.RegisterRoutedEvent(
            nameof(SettingsChanged),
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(DryingExposurePopup));

    /// <summary>
    /// This flag is true only while RefreshControls runs. The mode, side and manual handlers return
    /// at once when it is set, so writing to the controls does not push stale or partial settings
    /// back into Settings.
    /// </summary>
    private bool _isUpdatingFromDp;

    public DryingExposurePopup()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        this.ModeSegment.IsVisibleChanged += (_, _) => { };
    }

    public DryingExposureSettings Settings
    {
        get => (DryingExposureSettings)GetValue(SettingsProperty);
        set => SetValue(SettingsProperty, value);
    }

    public IPerimeterByExposedSide? Sides
    {
        get => (IPerimeterByExposedSide?)GetValue(SidesProperty);
        set => SetValue(SidesProperty, value);
    }

    public event RoutedEventHandler SettingsChanged
    {
        add => AddHandler(SettingsChangedEvent, value);
        remove => RemoveHandler(SettingsChangedEvent, value);
    }

    private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DryingExposurePopup)d).RefreshControls();
    }

    private static void OnSidesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DryingExposurePopup)d).RefreshControls();
    }

    /// <summary>
    /// Handlers are attached here rather than in the constructor so the first RefreshControls runs
    /// with the flag guard in place. OnUnloaded detaches them, so a reload does not duplicate them.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var segment = ModeSegment;
        // The selector is seeded before the mode-change hook below is attached, so this first
        // value does not come back through OnModeChanged as a user edit.
        if (segment.SelectedValue is null)
            segment.SelectedValue = (Settings ?? DryingExposureSettings.Default).Mode.ToString();

        TopCheck.Checked += OnSideToggled;
        TopCheck.Unchecked += OnSideToggled;
        BottomCheck.Checked += OnSideToggled;
        BottomCheck.Unchecked += OnSideToggled;
        LeftCheck.Checked += OnSideToggled;
        LeftCheck.Unchecked += OnSideToggled;
        RightCheck.Checked += OnSideToggled;
        RightCheck.Unchecked += OnSideToggled;
        ManualNumberBox.ValueChanged += OnManualValueChanged;

        // This descriptor hook is removed again in OnUnloaded. Without that removal, each reload
        // would add another listener.
        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
            SegmentedRadioGroup.SelectedValueProperty,
            typeof(SegmentedRadioGroup))
            .AddValueChanged(ModeSegment, OnModeChanged);

        RefreshControls();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        TopCheck.Checked -= OnSideToggled;
        TopCheck.Unchecked -= OnSideToggled;
        BottomCheck.Checked -= OnSideToggled;
        BottomCheck.Unchecked -= OnSideToggled;
        LeftCheck.Checked -= OnSideToggled;
        LeftCheck.Unchecked -= OnSideToggled;
        RightCheck.Checked -= OnSideToggled;
        RightCheck.Unchecked -= OnSideToggled;
        ManualNumberBox.ValueChanged -= OnManualValueChanged;
        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
            SegmentedRadioGroup.SelectedValueProperty,
            typeof(SegmentedRadioGroup))
            .RemoveValueChanged(ModeSegment, OnModeChanged);
    }

    private void RefreshControls()
    {
        // Changes that arrive before load are dropped here. OnLoaded calls this method once the
        // named controls are ready, so nothing is lost.
        if (!IsLoaded) return;
        _isUpdatingFromDp = true;
        try
        {
            var settings = Settings ?? DryingExposureSettings.Default;
            var sides = Sides;

            double topLen = sides?.TopPerimeter_mm ?? 0;
            double bottomLen = sides?.BottomPerimeter_mm ?? 0;
            double leftLen = sides?.LeftPerimeter_mm ?? 0;
            double rightLen = sides?.RightPerimeter_mm ?? 0;

            ModeSegment.SelectedValue = settings.Mode.ToString();

            // A side is shown as checked only if it is both exposed in Settings and has length.
            // Unchecking a zero-length side here does not change Settings, because the handler is
            // suppressed. The stored flag stays true until the user toggles any side, since
            // OnSideToggled then re-reads all four boxes.
            TopCheck.IsChecked = settings.TopExposed && topLen > 0;
            BottomCheck.IsChecked = settings.BottomExposed && bottomLen > 0;
            LeftCheck.IsChecked = settings.LeftExposed && leftLen > 0;
            RightCheck.IsChecked = settings.RightExposed && rightLen > 0;

            TopCheck.IsEnabled = topLen > 0;
            BottomCheck.IsEnabled = bottomLen > 0;
            LeftCheck.IsEnabled = leftLen > 0;
            RightCheck.IsEnabled = rightLen > 0;

            TopLengthText.Text = FormatLength(topLen);
            BottomLengthText.Text = FormatLength(bottomLen);
            LeftLengthText.Text = FormatLength(leftLen);
            RightLengthText.Text = FormatLength(rightLen);

            double totalPerimeter = sides?.TotalPerimeter_mm ?? 0;
            // With no total perimeter there is nothing to cap against, so the upper limit is
            // opened to double.MaxValue.
            ManualNumberBox.Maximum = totalPerimeter > 0 ? totalPerimeter : double.MaxValue;
            ManualNumberBox.Value = settings.ManualExposedPerimeter_mm;
            // FormatLength adds a leading space, which TrimStart removes. For example, a total of
            // 1200 becomes "of 1,200 mm total".
            ManualHelperText.Text = totalPerimeter > 0
                ? $"of {FormatLength(totalPerimeter).TrimStart()} total"
                : "";

            BySidesPanel.Visibility = settings.Mode == DryingExposureMode.BySides
                ? Visibility.Visible : Visibility.Collapsed;
            ManualPanel.Visibility = settings.Mode == DryingExposureMode.Manual
                ? Visibility.Visible : Visibility.Collapsed;

            // EmptySides stands in for null Sides, so the calculator always receives an object
            // with all lengths zero rather than null.
            double effective = DryingExposureCalculator.EffectiveExposedPerimeter_mm(
                settings,
                sides ?? EmptySides.Instance);
            // The footer shows the total only when Sides is present. With sides, it reads like
            // "Effective u = 800 of 1,200 mm".
            FooterText.Text = sides is not null
                ? $"Effective u = {FormatLengthBare(effective)} of {FormatLengthBare(totalPerimeter)} mm"
                : $"Effective u = {FormatLengthBare(effective)} mm";
        }
        finally
        {
            _isUpdatingFromDp = false;
        }
    }

    private void OnModeChanged(object? sender, EventArgs e)
    {
        if (_isUpdatingFromDp) return;
        // If the selected value does not parse as a DryingExposureMode name, the change is ignored
        // and Settings is left unchanged.
        if (!Enum.TryParse<DryingExposureMode>(ModeSegment.SelectedValue, out var mode))
            return;

        var current = Settings ?? DryingExposureSettings.Default;
        var updated = current with { Mode = mode };

        // Switching to Manual with no positive manual value seeds it with the full perimeter. For
        // example, a total of 1200 gives 1200. If Sides is null or its total is zero, the value
        // stays as it was.
        if (mode == DryingExposureMode.Manual && updated.ManualExposedPerimeter_mm <= 0)
        {
            var sides = Sides;
            if (sides is not null && sides.TotalPerimeter_mm > 0)
                updated = updated with { ManualExposedPerimeter_mm = sides.TotalPerimeter_mm };
        }

        Push(updated);
    }

    private void OnSideToggled(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingFromDp) return;
        var current = Settings ?? DryingExposureSettings.Default;
        // All four flags are rebuilt from the checkboxes, not just the one toggled. As a result, a
        // disabled, unchecked side is stored as not exposed.
        var updated = current with
        {
            TopExposed = TopCheck.IsChecked == true,
            BottomExposed = BottomCheck.IsChecked == true,
            LeftExposed = LeftCheck.IsChecked == true,
            RightExposed = RightCheck.IsChecked == true,
        };
        Push(updated);
    }

    private void OnManualValueChanged(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingFromDp) return;
        // A cleared box counts as 0. The tolerance check below skips the push when the value
        // equals the stored one, so no SettingsChanged is raised.
        double value = ManualNumberBox.Value ?? 0;
        var current = Settings ?? DryingExposureSettings.Default;
        if (Math.Abs(current.ManualExposedPerimeter_mm - value) < 1e-9)
            return;
        Push(current with { ManualExposedPerimeter_mm = value });
    }

    private void Push(DryingExposureSettings updated)
    {
        // Setting Settings fires OnSettingsChanged, which refreshes the controls under the flag
        // guard. That refresh happens before the event below reaches listeners.
        Settings = updated;
        RaiseEvent(new RoutedEventArgs(SettingsChangedEvent, this));
    }

    private static string FormatLength(double mm)
    {
        // The negated test sends zero, negative and NaN lengths to the dash. The leading space in
        // the other branch separates the figure from its label text.
        if (!(mm > 0)) return "—";
        return $" {mm.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} mm";
    }

    private static string FormatLengthBare(double mm)
    {
        // N0 with the invariant culture rounds to whole millimetres and groups with commas. For
        // example, 1499.6 becomes "1,500".
        return mm.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A shared all-zero implementation, so the calculator can be called when no Sides object is
    /// set.
    /// </summary>
    private sealed class EmptySides : IPerimeterByExposedSide
    {
        public static readonly EmptySides Instance = new();
        public double TotalPerimeter_mm => 0;
        public double TopPerimeter_mm => 0;
        public double BottomPerimeter_mm => 0;
        public double LeftPerimeter_mm => 0;
        public double RightPerimeter_mm => 0;
    }
}
