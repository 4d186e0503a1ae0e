/*
 * When enabled on a Slider, each preview wheel event moves Value by one SmallChange, up for a
 * positive Delta and down otherwise. The result is clamped to Minimum..Maximum, and the event is
 * marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Attached behavior that enables mouse wheel increment/decrement on a Slider.
    /// </summary>
    public static class SliderMouseWheelBehavior
    {
        public static readonly DependencyProperty EnableMouseWheelProperty =
            DependencyProperty.RegisterAttached(
                "EnableMouseWheel",
                typeof(bool),
                typeof(SliderMouseWheelBehavior),
                new PropertyMetadata(false, OnEnableMouseWheelChanged));

        public static bool GetEnableMouseWheel(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableMouseWheelProperty);
        }

        public static void SetEnableMouseWheel(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableMouseWheelProperty, value);
        }

        private static void OnEnableMouseWheelChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not Slider slider)
                return;

            if ((bool)e.NewValue)
                slider.PreviewMouseWheel += OnPreviewMouseWheel;
            else
                slider.PreviewMouseWheel -= OnPreviewMouseWheel;
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not Slider slider)
                return;

            // Only the sign of Delta matters; a Delta of 0 counts as a downward step.
            var change = e.Delta > 0 ? slider.SmallChange : -slider.SmallChange;
            // For example, Value 9.5 with SmallChange 1 and Maximum 10 becomes 10, not 10.5, on an
            // upward notch.
            slider.Value = Math.Clamp(slider.Value + change, slider.Minimum, slider.Maximum);
            // Handled so that an enclosing ScrollViewer does not also scroll on the same notch.
            e.Handled = true;
        }
    }
}
