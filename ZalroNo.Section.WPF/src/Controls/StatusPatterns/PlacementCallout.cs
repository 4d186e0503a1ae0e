using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Controls.StatusPatterns;

/// <summary>
/// A transient callout shown over a target element when the action that is asked about has no
/// enabled control to hang the question off - a disabled Apply being the standard instance. It
/// dismisses itself after <see cref="AutoDismissAfter"/>, so it never pins itself.
/// </summary>
[TemplatePart(Name = PopupPart, Type = typeof(Popup))]
public sealed class PlacementCallout : Control
{
    public const string PopupPart = "PART_Popup";

    /// <summary>
    /// The default delay is 3.5 seconds after each Show.
    /// </summary>
    private static readonly TimeSpan DefaultDismissDelay = TimeSpan.FromSeconds(3.5);

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(PlacementCallout),
        new FrameworkPropertyMetadata((string?)null));

    /// <summary>
    /// IsOpen is read-only from outside. Only Show and Dismiss change it.
    /// </summary>
    private static readonly DependencyPropertyKey IsOpenPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(IsOpen), typeof(bool), typeof(PlacementCallout),
        new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty IsOpenProperty = IsOpenPropertyKey.DependencyProperty;

    /// <summary>
    /// PlacementTarget is set only through Show.
    /// </summary>
    private static readonly DependencyPropertyKey PlacementTargetPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(PlacementTarget), typeof(UIElement), typeof(PlacementCallout),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty PlacementTargetProperty = PlacementTargetPropertyKey.DependencyProperty;

    public static readonly DependencyProperty AutoDismissAfterProperty = DependencyProperty.Register(
        nameof(AutoDismissAfter), typeof(TimeSpan), typeof(PlacementCallout),
        new FrameworkPropertyMetadata(DefaultDismissDelay));

    private readonly DispatcherTimer _timer;

    /// <summary>
    /// The timer belongs to the dispatcher of the thread that builds the callout, so Dismiss runs
    /// on that thread.
    /// </summary>
    public PlacementCallout()
    {
        _timer = new DispatcherTimer();
        _timer.Tick += (_, _) => Dismiss();
    }

    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public bool IsOpen => (bool)GetValue(IsOpenProperty);

    public UIElement? PlacementTarget => (UIElement?)GetValue(PlacementTargetProperty);

    public TimeSpan AutoDismissAfter
    {
        get => (TimeSpan)GetValue(AutoDismissAfterProperty);
        set => SetValue(AutoDismissAfterProperty, value);
    }

    /// <summary>
    /// Shows the callout over <paramref name="target"/> and starts the dismissal timer.
    /// IsOpen is cleared before it is set, so a callout that is already open opens again.
    /// </summary>
    public void Show(FrameworkElement target, string message)
    {
        // With a null target, nothing changes, and an open callout stays open.
        if (target is null)
        {
            return;
        }

        Message = message;
        SetValue(PlacementTargetPropertyKey, target);
        // Setting true over true raises no property change. Clearing it first makes the reopen
        // observable.
        SetValue(IsOpenPropertyKey, false);
        SetValue(IsOpenPropertyKey, true);
        // Stopping and starting again restarts the full delay from the latest Show.
        _timer.Stop();
        // AutoDismissAfter is read only here, so a change while the callout is open applies from
        // the next Show. A negative value makes DispatcherTimer throw.
        _timer.Interval = AutoDismissAfter;
        _timer.Start();
    }

    public void Dismiss()
    {
        // Stopping the timer prevents a later tick. Calling Dismiss on a closed callout changes
        // nothing.
        _timer.Stop();
        SetValue(IsOpenPropertyKey, false);
    }
}
