using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// Provides reusable scroll wheel behavior for ComboBox controls.
/// Scrolls through items by changing the selection when focused or hovered.
/// </summary>
public static class ComboBoxScrollBehavior
{
    /// <summary>
    /// Weak keys mean a recorded hover does not keep a ComboBox alive. StrongBox lets the tick be
    /// updated in place.
    /// </summary>
    private static readonly ConditionalWeakTable<ComboBox, StrongBox<long>> _mouseEnterTicks = new();

    /// <summary>
    /// Returns true when the ComboBox is focused or has been hovered for at least 300 ms.
    /// </summary>
    public static bool IsHoverTimeoutMet(ComboBox comboBox)
    {
        if (comboBox.IsKeyboardFocusWithin) return true;
        if (!_mouseEnterTicks.TryGetValue(comboBox, out var box)) return false;
        return Environment.TickCount64 - box.Value >= ScrollWheelSettings.HoverThresholdMs;
    }

    /// <summary>
    /// Event handler for ComboBox.MouseEnter. Records hover start time.
    /// </summary>
    public static void OnComboBoxMouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            // Each enter overwrites the tick, so the 300 ms wait starts again.
            _mouseEnterTicks.GetOrCreateValue(comboBox).Value = Environment.TickCount64;
        }
    }

    /// <summary>
    /// Event handler for ComboBox.PreviewMouseWheel.
    /// Scrolls through items when hovered but not dropdown-open.
    /// </summary>
    public static void OnComboBoxPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!ScrollWheelSettings.IsScrollToChangeEnabled) return;
        if (sender is not ComboBox comboBox) return;
        if (comboBox.IsDropDownOpen) return;

        int itemCount = comboBox.Items.Count;
        if (itemCount == 0) return;

        // This is the same test as IsHoverTimeoutMet; keep the 300 ms values in step.
        if (!comboBox.IsKeyboardFocusWithin)
        {
            if (!_mouseEnterTicks.TryGetValue(comboBox, out var box) ||
                Environment.TickCount64 - box.Value < ScrollWheelSettings.HoverThresholdMs)
                return;
        }

        int currentIndex = comboBox.SelectedIndex;

        // Wheel up selects the previous item. With no selection (-1), wheel down selects item 0
        // and wheel up does nothing.
        if (e.Delta > 0 && currentIndex > 0)
        {
            comboBox.SelectedIndex = currentIndex - 1;
        }
        else if (e.Delta < 0 && currentIndex < itemCount - 1)
        {
            comboBox.SelectedIndex = currentIndex + 1;
        }

        // The event is still handled at either end of the list, so the wheel does not scroll a
        // parent. The earlier returns leave it unhandled.
        e.Handled = true;
    }
}
