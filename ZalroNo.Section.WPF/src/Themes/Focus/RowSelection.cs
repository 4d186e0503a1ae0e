/*
 * Declares an attached boolean, false unless set, that marks an element's row as selected.
 */
using System.Windows;
using DependencyObject = System.Windows.DependencyObject;

namespace ZalroNo.Section.WPF.Themes.Focus;

/// <summary>
/// Attached flag marking a row as selected.
/// </summary>
public static class RowSelection
{
    /// <summary>
    /// The getter and setter only read and write the value on the element passed in; nothing in
    /// this class sets it.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.RegisterAttached(
            "IsSelected", typeof(bool), typeof(RowSelection), new PropertyMetadata(false));

    public static bool GetIsSelected(DependencyObject element) =>
        (bool)element.GetValue(IsSelectedProperty);

    public static void SetIsSelected(DependencyObject element, bool value) =>
        element.SetValue(IsSelectedProperty, value);
}
