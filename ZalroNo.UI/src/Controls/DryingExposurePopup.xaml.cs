/*
 * Edits a DryingExposureSettings value in a popup, either as four side checkboxes or as one manual
 * perimeter number, and shows the resulting effective exposed perimeter. Settings and Sides come
 * in through dependency properties, and each change calls RefreshControls. RefreshControls writes
 * them into the controls while _isUpdatingFromDp makes the control handlers ignore those writes.
 * User edits flow the other way: the handlers build a new settings record with a with-expression
 * and hand it to Push, which stores it back into Settings and raises the bubbling SettingsChanged
 * event. Handlers are attached in OnLoaded and detached in OnUnloaded, and refreshes are skipped
 * until the control is loaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.UI.Theming;
using PropertyDescriptor = System.ComponentModel.PropertyDescriptor;

namespace ZalroNo.UI.Controls
{
    public partial class DryingExposurePopup : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a value written by Push flows back to the bound source. The
        /// default is DryingExposureSettings.Default, and every reader still falls back to Default
        /// when the value is null.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(DryingExposureSettings), typeof(DryingExposurePopup),
            new FrameworkPropertyMetadata(DryingExposureSettings.Default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSettingsChanged));

        /// <summary>
        /// Null means no section geometry is known: every side then counts as zero length, its
        /// checkbox is disabled and the manual field gets no upper limit.
        /// </summary>
        public static readonly DependencyProperty SidesProperty = DependencyProperty.Register(
            nameof(Sides), typeof(IPerimeterByExposedSide), typeof(DryingExposurePopup),
            new FrameworkPropertyMetadata(null, OnSidesChanged));

        /// <summary>
        /// Raised only after Push has stored the new value, so handlers that read Settings see the
        /// update.
        /// </summary>
        public static readonly RoutedEvent SettingsChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SettingsChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DryingExposurePopup));

        /// <summary>
        /// True only while RefreshControls writes into the controls; every user handler returns
        /// early while it is set, so programmatic updates never turn into a second Push.
        /// </summary>
        private bool _isUpdatingFromDp;

        public DryingExposurePopup()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ModeSegment.IsVisibleChanged += (_, _) => { };
        }

        public DryingExposureSettings? Settings
        {
            get => (DryingExposureSettings?)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public IPerimeterByExposedSide? Sides
        {
            get => (IPerimeterByExposedSide?)GetValue(SidesProperty);
            set => SetValue(SidesProperty, value);
        }

        public event RoutedEventHandler? SettingsChanged
        {
            add => AddHandler(SettingsChangedEvent, value);
            remove => RemoveHandler(SettingsChangedEvent, value);
        }

        private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((DryingExposurePopup)d).RefreshControls();

        private static void OnSidesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((DryingExposurePopup)d).RefreshControls();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // HostFallback.SupplyMissing receives this control, the popup styles dictionary and
            // four resource keys used by the XAML.
            HostFallback.SupplyMissing(this, PopupsDictionary,
                "SettingsPopupBorderStyle",
                "SettingsPopupHeaderStyle",
                "FontSizeLabel",
                "PopupCornerRadius");

            // Give the group an initial selection so that one segment
            // appears chosen.
            if (ModeSegment.SelectedValue == null)
                ModeSegment.SelectedValue = (Settings ?? DryingExposureSettings.Default).Mode.ToString();

            // Attached on every Loaded and removed on every Unloaded, so a reloaded control holds
            // exactly one subscription per event.
            TopCheck.Checked += OnSideToggled;
            TopCheck.Unchecked += OnSideToggled;
            BottomCheck.Checked += OnSideToggled;
            BottomCheck.Unchecked += OnSideToggled;
            LeftCheck.Checked += OnSideToggled;
            LeftCheck.Unchecked += OnSideToggled;
            RightCheck.Checked += OnSideToggled;
            RightCheck.Unchecked += OnSideToggled;
            ManualNumberField.ValueChanged += OnManualValueChanged;
            DependencyPropertyDescriptor
                .FromProperty(SegmentedRadioGroup.SelectedValueProperty, typeof(SegmentedRadioGroup))
                .AddValueChanged(ModeSegment, OnModeChanged);

            // Needed because OnSettingsChanged and OnSidesChanged do nothing until the control is
            // loaded, so values set before loading are first shown here.
            RefreshControls();
        }

        /// <summary>
        /// Detaches what OnLoaded attaches, so a reload does not stack handlers and the static
        /// descriptor does not keep the control alive.
        /// </summary>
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
            ManualNumberField.ValueChanged -= OnManualValueChanged;
            DependencyPropertyDescriptor
                .FromProperty(SegmentedRadioGroup.SelectedValueProperty, typeof(SegmentedRadioGroup))
                .RemoveValueChanged(ModeSegment, OnModeChanged);
        }

        private void RefreshControls()
        {
            if (!IsLoaded) return;
            _isUpdatingFromDp = true;
            try
            {
                var settings = Settings ?? DryingExposureSettings.Default;
                // Enum names must match the segment values in the XAML ("BySides", "Manual").
                ModeSegment.SelectedValue = settings.Mode.ToString();

                var sides = Sides;
                var topLen = sides?.TopPerimeter_mm    ?? 0;
                var botLen = sides?.BottomPerimeter_mm ?? 0;
                var leftLen = sides?.LeftPerimeter_mm   ?? 0;
                var rightLen = sides?.RightPerimeter_mm ?? 0;

                // A side is checked only if the settings mark it exposed and its length is
                // positive. For example, TopExposed true with a top perimeter of 0 leaves the box
                // unchecked and, below, disabled. The stored flag itself is not changed here.
                TopCheck   .IsChecked = settings.TopExposed    && topLen   > 0;
                BottomCheck.IsChecked = settings.BottomExposed && botLen   > 0;
                LeftCheck  .IsChecked = settings.LeftExposed   && leftLen  > 0;
                RightCheck .IsChecked = settings.RightExposed  && rightLen > 0;

                TopCheck   .IsEnabled = topLen   > 0;
                BottomCheck.IsEnabled = botLen   > 0;
                LeftCheck  .IsEnabled = leftLen  > 0;
                RightCheck .IsEnabled = rightLen > 0;

                TopLengthText   .Text = FormatLength(topLen);
                BottomLengthText.Text = FormatLength(botLen);
                LeftLengthText  .Text = FormatLength(leftLen);
                RightLengthText .Text = FormatLength(rightLen);

                var total = sides?.TotalPerimeter_mm ?? 0;
                ManualNumberField.Maximum = total > 0 ? total : double.MaxValue;
                ManualNumberField.Value   = settings.ManualExposedPerimeter_mm;
                // Example: a total of 1500 gives "of 1,500 mm total"; TrimStart drops the leading
                // space that FormatLength adds.
                ManualHelperText.Text     = total > 0 ? "of " + FormatLength(total).TrimStart() + " total" : "";

                BySidesPanel.Visibility = settings.Mode == DryingExposureMode.BySides ? Visibility.Visible : Visibility.Collapsed;
                ManualPanel .Visibility = settings.Mode == DryingExposureMode.Manual  ? Visibility.Visible : Visibility.Collapsed;

                // EmptySides replaces a null Sides, so the calculator always receives an object
                // whose perimeters are all zero.
                var effective = DryingExposureCalculator.EffectiveExposedPerimeter_mm(
                    settings, sides ?? EmptySides.Instance);
                // Without Sides the footer omits the total, e.g. "Effective u = 800 mm"; with
                // Sides it reads "Effective u = 800 of 1,500 mm".
                FooterText.Text = sides is null
                    ? $"Effective u = {FormatLengthBare(effective)} mm"
                    : $"Effective u = {FormatLengthBare(effective)} of {FormatLengthBare(total)} mm";
            }
            finally
            {
                _isUpdatingFromDp = false;
            }
        }

        private void OnModeChanged(object? sender, EventArgs e)
        {
            if (_isUpdatingFromDp) return;
            // SelectedValue is the segment value. A value that is not an enum name is ignored.
            if (!Enum.TryParse<DryingExposureMode>(ModeSegment.SelectedValue, out var newMode)) return;
            // The with-expression copies the current record and changes only Mode, so the side
            // flags and the manual value are kept.
            var updated = (Settings ?? DryingExposureSettings.Default) with { Mode = newMode };
            // Seed Manual with the full perimeter on first switch so users don't
            // arrive at 0 mm. We only fill when the stored value is zero, so we
            // don't overwrite a deliberate user value left over from a prior
            // Manual session.
            if (newMode == DryingExposureMode.Manual && updated.ManualExposedPerimeter_mm <= 0)
            {
                // Example: a stored manual value of 0 and a total of 1,200 mm gives a manual value
                // of 1,200; with no Sides the total is 0 and the value stays 0.
                var total = Sides?.TotalPerimeter_mm ?? 0;
                if (total > 0)
                    updated = updated with { ManualExposedPerimeter_mm = total };
            }
            Push(updated);
        }

        private void OnSideToggled(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingFromDp) return;
            var settings = Settings ?? DryingExposureSettings.Default;
            // All four flags are rebuilt from the checkboxes, not only the one clicked. A side
            // that RefreshControls left unchecked because its length is 0 is therefore written
            // back as not exposed.
            Push(settings with
            {
                TopExposed    = TopCheck   .IsChecked == true,
                BottomExposed = BottomCheck.IsChecked == true,
                LeftExposed   = LeftCheck  .IsChecked == true,
                RightExposed  = RightCheck .IsChecked == true,
            });
        }

        private void OnManualValueChanged(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingFromDp) return;
            var newValue = ManualNumberField.Value ?? 0;
            var settings = Settings ?? DryingExposureSettings.Default;
            // Values within 1e-9 of the stored one count as unchanged, so neither a Settings write
            // nor a SettingsChanged event is produced; an empty field counts as 0.
            if (Math.Abs(settings.ManualExposedPerimeter_mm - newValue) < 1e-9) return;
            Push(settings with { ManualExposedPerimeter_mm = newValue });
        }

        private void Push(DryingExposureSettings updated)
        {
            // Setting Settings runs OnSettingsChanged, which refreshes the controls under
            // _isUpdatingFromDp before the event is raised.
            Settings = updated;
            RaiseEvent(new RoutedEventArgs(SettingsChangedEvent, this));
        }

        /// <summary>
        /// Example: 1234.5 gives " 1,235 mm" with a leading space, while zero and negative lengths
        /// give an em dash. Invariant culture keeps the comma grouping independent of the user's
        /// locale.
        /// </summary>
        private static string FormatLength(double mm) =>
            mm > 0 ? " " + mm.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + " mm" : "—";

        /// <summary>
        /// Same number format with no space or unit; zero prints as "0" rather than a dash.
        /// </summary>
        private static string FormatLengthBare(double mm) =>
            mm.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);

        private static readonly Uri PopupsDictionary = new(
            "pack://application:,,,/ZalroNo.UI;component/Styles/Popups.xaml",
            UriKind.Absolute);

        /// <summary>
        /// Reports zero for every perimeter; used only when Sides is null in RefreshControls.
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
}
