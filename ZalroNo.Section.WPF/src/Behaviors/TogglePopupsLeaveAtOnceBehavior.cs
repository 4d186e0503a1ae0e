using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Removes the popup animation of every <c>TogglePopupButton</c> under its host.
/// </summary>
/// <remarks>
/// Walks the visual tree and sets each button's popup animation to
/// <see cref="PopupAnimation.None"/>, when the host is loaded.
/// </remarks>
public static class TogglePopupsLeaveAtOnceBehavior
{
    /// <summary>
    /// Whether the popup animations under this element are turned off.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(TogglePopupsLeaveAtOnceBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

    /// <inheritdoc cref="IsEnabledProperty"/>
    public static bool GetIsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);

    /// <inheritdoc cref="IsEnabledProperty"/>
    public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

    /// <summary>
    /// Runs the pass on every load of the element, and at once if it is already loaded.
    /// </summary>
    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        // Removed first so that enabling twice adds one handler, and disabling leaves none.
        element.Loaded -= OnLoaded;

        // Both false and null turn the behaviour off.
        if (e.NewValue is not true)
            return;

        element.Loaded += OnLoaded;

        // Loaded has already been raised for this element, so the pass runs now. Later loads rerun
        // it.
        if (element.IsLoaded)
            StopFading(element);
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => StopFading(sender as DependencyObject);

    private static void StopFading(DependencyObject? node)
    {
        // SetCurrentValue changes the value without replacing a binding or local value on the
        // property.
        if (node is ZalroNo.UI.Controls.TogglePopupButton toggle)
            toggle.SetCurrentValue(ZalroNo.UI.Controls.TogglePopupButton.PopupAnimationProperty,
                PopupAnimation.None);

        // The whole subtree is walked, including each button's own children. Buttons added after
        // the pass are reached only on the next load.
        int count = VisualTreeHelper.GetChildrenCount(node!);
        for (int index = 0; index < count; index++)
            StopFading(VisualTreeHelper.GetChild(node!, index));
    }
}
