/*
 * Attached property that, when set true on a ComboBox, widens its drop-down so the popup content
 * is at least as wide as the combo plus one vertical scroll bar. Setting it true subscribes a
 * DropDownOpened handler and setting it false removes it. The width is recomputed on every
 * opening, so a combo that has since been resized gets a current value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BeamEC2.WPF.Extensions;

public static class ComboBoxDropdownPopupWidth
{
    public static readonly DependencyProperty ReserveScrollBarSpaceProperty =
        DependencyProperty.RegisterAttached(
            "ReserveScrollBarSpace",
            typeof(bool),
            typeof(ComboBoxDropdownPopupWidth),
            new PropertyMetadata(false, OnReserveScrollBarSpaceChanged)
        );

    public static bool GetReserveScrollBarSpace(DependencyObject obj) =>
        (bool)obj.GetValue(ReserveScrollBarSpaceProperty);

    public static void SetReserveScrollBarSpace(DependencyObject obj, bool value) =>
        obj.SetValue(ReserveScrollBarSpaceProperty, value);

    private static void OnReserveScrollBarSpaceChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e
    )
    {
        // Non-ComboBox targets are ignored, so the property has no effect on them.
        if (d is not ComboBox comboBox)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            comboBox.DropDownOpened += OnDropDownOpened;
        }
        else
        {
            comboBox.DropDownOpened -= OnDropDownOpened;
        }
    }

    private static void OnDropDownOpened(object sender, System.EventArgs e)
    {
        var comboBox = (ComboBox)sender;
        // The popup is found by its template part name. If the template has no part of that name,
        // or the popup's child is not a FrameworkElement, the width is left untouched.
        if (
            comboBox.Template?.FindName("PART_Popup", comboBox)
            is not Popup popup
        )
        {
            return;
        }

        if (popup.Child is not FrameworkElement popupContent)
        {
            return;
        }

        // Example: a combo 200 wide with a system scroll bar width of 17 gives a MinWidth of 217.
        popupContent.MinWidth =
            comboBox.ActualWidth + SystemParameters.VerticalScrollBarWidth;
    }
}
