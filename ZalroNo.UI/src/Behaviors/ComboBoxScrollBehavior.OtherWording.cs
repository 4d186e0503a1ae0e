/*
 * Lets the mouse wheel step a closed ComboBox's selection one item at a time, gated by
 * ScrollWheelSettings.IsScrollToChangeEnabled. The wheel is accepted only when the box has
 * keyboard focus, or when the pointer entered it at least 300 ms ago. OnComboBoxMouseEnter must be
 * wired to MouseEnter to record that entry time; without a recorded time, an unfocused box ignores
 * the wheel. IsHoverTimeoutMet exposes the same focus-or-hover test to other callers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.UI.Behaviors
{
    public static class ComboBoxScrollBehavior
    {
        /// <summary>
        /// Keyed weakly by ComboBox so entries do not keep controls alive; the StrongBox lets each
        /// mouse-enter overwrite the stored tick in place.
        /// </summary>
        private static readonly ConditionalWeakTable<ComboBox, StrongBox<long>> _mouseEnterTicks = new ConditionalWeakTable<ComboBox, StrongBox<long>>();
        private const int HoverThresholdMs = 300;

        public static bool IsHoverTimeoutMet(ComboBox comboBox)
        {
            if (comboBox.IsKeyboardFocusWithin)
                return true;
            if (!_mouseEnterTicks.TryGetValue(comboBox, out StrongBox<long>? box))
                return false;
            // TickCount64 counts milliseconds, so this is true once the pointer has been over the
            // box for 300 ms or more since its last MouseEnter.
            return (Environment.TickCount64 - box.Value) >= HoverThresholdMs;
        }

        public static void OnComboBoxMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                StrongBox<long> box = _mouseEnterTicks.GetOrCreateValue(comboBox);
                box.Value = Environment.TickCount64;
            }
        }

        public static void OnComboBoxPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ScrollWheelSettings.IsScrollToChangeEnabled)
                return;

            if (sender is not ComboBox comboBox)
                return;

            // With the drop-down open, the wheel is left to scroll the list itself.
            if (comboBox.IsDropDownOpen)
                return;

            int count = comboBox.Items.Count;
            if (count == 0)
                return;

            if (!comboBox.IsKeyboardFocusWithin)
            {
                if (!_mouseEnterTicks.TryGetValue(comboBox, out StrongBox<long>? box))
                    return;
                if (Environment.TickCount64 - box.Value < HoverThresholdMs)
                    return;
            }

            int newIndex = comboBox.SelectedIndex;

            // Positive Delta (wheel up) selects the previous item and negative selects the next,
            // clamped at both ends. With no selection (-1), wheel down selects item 0 and wheel up
            // does nothing.
            if (e.Delta > 0 && newIndex > 0)
            {
                comboBox.SelectedIndex = newIndex - 1;
            }
            else if (e.Delta < 0 && newIndex < count - 1)
            {
                comboBox.SelectedIndex = newIndex + 1;
            }

            // Marked handled even at the first or last item, so the wheel does not also scroll an
            // enclosing ScrollViewer once the gates above pass.
            e.Handled = true;
        }
    }
}
