using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// A press on content rendered over a TabItem's header may never select the tab. This selects the tab on the press itself,
/// handled in preview so nothing in the header can swallow the press before the tab sees it.
/// </summary>
public static class PointerSelectableTabItemBehavior
{
    public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
        "Enable", typeof(bool), typeof(PointerSelectableTabItemBehavior), new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(DependencyObject element)
        => (bool)element.GetValue(EnableProperty);

    public static void SetEnable(DependencyObject element, bool value)
        => element.SetValue(EnableProperty, value);

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TabItem tabItem)
        {
            return;
        }

        // Removed first, so enabling twice still attaches one handler and disabling leaves none.
        tabItem.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;

        if (e.NewValue is true)
        {
            tabItem.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }
    }

    private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A disabled tab is never selected by a press.
        if (sender is TabItem tabItem && tabItem.IsEnabled)
        {
            // SetCurrentValue keeps any binding on IsSelected; the press is left unhandled, so
            // header content still receives it.
            tabItem.SetCurrentValue(TabItem.IsSelectedProperty, true);
        }
    }
}
