using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Visualization;
using Keyboard = System.Windows.Input.Keyboard;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Zoom-level picker of the section viewport toolbar. Choosing a rung or
/// typing a percentage asks the host to set the camera to that exact
/// magnification.
/// </summary>
public partial class ZoomLevelPicker : System.Windows.Controls.UserControl
{
    /// <summary>Current camera magnification as a fraction (1.25 = 125%).</summary>
    public static readonly DependencyProperty ZoomScaleProperty =
        DependencyProperty.Register(nameof(ZoomScale), typeof(double), typeof(ZoomLevelPicker),
            new PropertyMetadata(1.0, OnZoomScaleChanged));

    /// <summary>Whether the rung list is shown.</summary>
    public static readonly DependencyProperty IsPickerOpenProperty =
        DependencyProperty.Register(nameof(IsPickerOpen), typeof(bool), typeof(ZoomLevelPicker),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsPickerOpenChanged));

    public double ZoomScale
    {
        get => (double)GetValue(ZoomScaleProperty);
        set => SetValue(ZoomScaleProperty, value);
    }

    public bool IsPickerOpen
    {
        get => (bool)GetValue(IsPickerOpenProperty);
        set => SetValue(IsPickerOpenProperty, value);
    }

    /// <summary>The candidate rung rows, top first.</summary>
    public IReadOnlyList<ZoomPresetRow> Rows { get; } = [.. ZoomPresets.Ladder.Select(static scale => new ZoomPresetRow(scale))];

    /// <summary>
    /// Fires with the requested absolute camera magnification.
    /// </summary>
    public event EventHandler<double>? ZoomRequested;

    /// <summary>Fires when fit/zoom-extents is requested.</summary>
    public event RoutedEventHandler? FitRequested;

    public ZoomLevelPicker()
    {
        InitializeComponent();
        // Each picker builds its own Rows, so the current-rung marks are per instance.
        PresetList.ItemsSource = Rows;
        // Rung clicks bubble up to the list and are resolved here.
        PresetList.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
            new RoutedEventHandler(OnPresetClicked));
        // The list closes before the event is raised, the same as for a rung click or a committed
        // value.
        FitButton.Click += (_, e) =>
        {
            IsPickerOpen = false;
            FitRequested?.Invoke(this, e);
        };
        // Enter commits the typed value. Escape closes the list without committing. Both keys are
        // marked handled so they stop here.
        CustomZoomBox.KeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                CommitCustomZoom();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                IsPickerOpen = false;
                e.Handled = true;
            }
        };
        // Selecting all on focus means typing replaces the seeded number instead of appending to
        // it.
        CustomZoomBox.GotKeyboardFocus += (_, _) => CustomZoomBox.SelectAll();
        // The change callback does not run for the default 1.0, so the face and the marks are set
        // once here.
        SyncToZoomScale();
    }

    private static void OnZoomScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ZoomLevelPicker)d).SyncToZoomScale();
    }

    /// <summary>
    /// Only the closed-to-open change reseeds. Closing leaves the box text as it is.
    /// </summary>
    private static void OnIsPickerOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Seed the box with the current value each time the list opens.
        if (e is { OldValue: false, NewValue: true })
        {
            ((ZoomLevelPicker)d).SeedCustomZoom();
        }
    }

    /// <summary>
    /// Mirrors the committed <see cref="ZoomScale"/> into the readout face and
    /// the current-row mark.
    /// </summary>
    private void SyncToZoomScale()
    {
        FaceText.Text = ZoomPresets.Format(ZoomScale);
        foreach (var row in Rows)
        {
            // Each row is tested on its own within CurrentTolerance. For example, 1.004 marks the
            // 100% rung. Rungs lie at least 0.25 apart, so at most one row is marked.
            row.IsCurrent = ZoomPresets.IsCurrent(ZoomScale, row.Scale);
        }
    }

    private void SeedCustomZoom()
    {
        CustomZoomBox.Text = ZoomPresets.Format(ZoomScale).TrimEnd('%').TrimEnd('\u202F');
    }

    private void OnPresetClicked(object sender, RoutedEventArgs e)
    {
        // Clicks from any element inside the list arrive here. Only an element whose DataContext
        // is a row counts; anything else is ignored.
        if (e.OriginalSource is not System.Windows.FrameworkElement source
            || source.DataContext is not ZoomPresetRow row)
        {
            return;
        }
        IsPickerOpen = false;
        ZoomRequested?.Invoke(this, row.Scale);
    }

    private void CommitCustomZoom()
    {
        // Text that does not parse is replaced by the current value, and the list stays open.
        if (!ZoomPresets.TryParsePercentage(CustomZoomBox.Text, out var scale))
        {
            SeedCustomZoom();
            return;
        }
        IsPickerOpen = false;
        ZoomRequested?.Invoke(this, scale);
    }
}
