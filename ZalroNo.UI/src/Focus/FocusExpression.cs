using System.Windows;

namespace ZalroNo.UI.Focus;

/// <summary>
/// Provides the <c>ShowsKeyboardFocus</c> attached property, registered through
/// <see cref="ShowsKeyboardFocusProperty"/>, which defaults to <c>false</c>.
/// </summary>
public static class FocusExpression
{
    /// <summary>
    /// Identifies the <c>ShowsKeyboardFocus</c> attached property.
    /// </summary>
    public static readonly DependencyProperty ShowsKeyboardFocusProperty =
        DependencyProperty.RegisterAttached("ShowsKeyboardFocus", typeof(bool), typeof(FocusExpression), new PropertyMetadata(false));

    /// <summary>
    /// The accessor pair lets XAML set FocusExpression.ShowsKeyboardFocus. Elements that never set
    /// it read the metadata default, false.
    /// </summary>
    public static bool GetShowsKeyboardFocus(DependencyObject element) => (bool)element.GetValue(ShowsKeyboardFocusProperty);
    public static void SetShowsKeyboardFocus(DependencyObject element, bool value) => element.SetValue(ShowsKeyboardFocusProperty, value);
}
