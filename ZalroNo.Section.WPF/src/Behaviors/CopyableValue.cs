using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroNo.Desktop.Notifications;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Attached behavior that copies the first displayed text inside a button to the clipboard
/// when the button is clicked, and shows a toast confirmation.
/// </summary>
public static class CopyableValue
{
    /// <summary>
    /// Attached property that enables click-to-copy on a ButtonBase.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled",
        typeof(bool),
        typeof(CopyableValue),
        new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Gets whether click-to-copy is enabled on the element.
    /// </summary>
    public static bool GetIsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);

    /// <summary>
    /// Sets whether click-to-copy is enabled on the element.
    /// </summary>
    public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ButtonBase button) return;

        if ((bool)e.NewValue)
        {
            button.Click += OnClick;
            // Unloading removes both handlers; loading the button again subscribes them again.
            button.Unloaded += OnUnloaded;
            button.Loaded += OnLoaded;
        }
        else
        {
            button.Click -= OnClick;
            button.Unloaded -= OnUnloaded;
            button.Loaded -= OnLoaded;
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ButtonBase button || !GetIsEnabled(button)) return;
        button.Click -= OnClick;
        button.Click += OnClick;
        button.Unloaded -= OnUnloaded;
        button.Unloaded += OnUnloaded;
    }

    private static void OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not ButtonBase button) return;

        // Find the data value text by walking the visual tree toward the TextBlock
        // that holds the displayed value.
        string? text = FindChildText(button);

        // An empty or whitespace-only value is neither copied nor toasted.
        if (string.IsNullOrWhiteSpace(text)) return;

        try
        {
            // The toast appears only after SetText succeeds. If the clipboard throws, no
            // confirmation is shown.
            Clipboard.SetText(text);
            AnchoredToastHelper.Show("Copied to clipboard", button, ToastType.Success);
        }
        catch
        {
            // Clipboard can be busy or denied — silently ignore.
        }
    }

    private static string? FindChildText(DependencyObject parent)
    {
        // Depth-first search in child order; the first TextBlock found wins. If that TextBlock is
        // empty, the search stops there and nothing is copied.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is TextBlock tb)
                return tb.Text;

            var result = FindChildText(child);
            if (result != null)
                return result;
        }
        return null;
    }

    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ButtonBase button) return;
        button.Click -= OnClick;
        button.Unloaded -= OnUnloaded;
    }
}
