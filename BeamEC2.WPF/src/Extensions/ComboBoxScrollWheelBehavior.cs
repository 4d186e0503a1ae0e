/*
 * Attached property that lets the mouse wheel step the selection of a closed ComboBox under the
 * pointer, one item per wheel event. Setting it true subscribes to PreviewMouseWheel and setting
 * it false unsubscribes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeamEC2.WPF.Extensions;

public static class ComboBoxScrollWheelBehavior
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(ComboBoxScrollWheelBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged)
        );

    public static bool GetIsEnabled(DependencyObject obj) =>
        (bool)obj.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject obj, bool value) =>
        obj.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e
    )
    {
        if (d is not ComboBox comboBox)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            comboBox.PreviewMouseWheel += OnPreviewMouseWheel;
        }
        else
        {
            comboBox.PreviewMouseWheel -= OnPreviewMouseWheel;
        }
    }

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var comboBox = (ComboBox)sender;
        // These early returns leave the event unhandled, so the wheel keeps its normal routing.
        // This covers an empty or disabled combo, an open drop-down, and a pointer that is not
        // over the combo.
        if (comboBox.Items.Count == 0 || !comboBox.IsEnabled)
        {
            return;
        }

        if (comboBox.IsDropDownOpen)
        {
            return;
        }

        if (!comboBox.IsMouseOver)
        {
            return;
        }

        // With nothing selected (-1), wheel up keeps -1 and wheel down selects index 0, since -1
        // is below Count - 1.
        var selectedIndex = comboBox.SelectedIndex;
        var newIndex = selectedIndex;
        // A positive delta moves toward the top of the list. Selection stops at either end instead
        // of wrapping: from index 0, up stays at 0, and with 3 items, down from index 2 stays at
        // 2.
        if (e.Delta > 0)
        {
            newIndex = selectedIndex > 0 ? selectedIndex - 1 : selectedIndex;
        }
        else if (e.Delta < 0)
        {
            newIndex =
                selectedIndex < comboBox.Items.Count - 1
                    ? selectedIndex + 1
                    : selectedIndex;
        }

        if (newIndex != selectedIndex)
        {
            comboBox.SelectedIndex = newIndex;
        }

        // The event is marked handled even when the index did not change or the delta was zero. As
        // a result, wheeling over a closed combo never reaches the containers around it.
        e.Handled = true;
    }
}
