using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// The carried figure's selected state. While a <see cref="NumberField"/> is keyboard focused,
/// editable, shows its placeholder as its value and has not been typed into, its placeholder
/// TextBlock is painted with the field's own SelectionBrush at SelectionOpacity.
/// </summary>
/// <remarks>
/// The typed-state subscription lasts one editing pass: it starts on focus and stops the moment
/// the field loses keyboard focus, so idle fields carry no handler.
/// </remarks>
internal static class CarriedFigureSelection
{
    private const string PlaceholderPart = "Placeholder";

    /// <summary>
    /// Subscribes to typing and focus loss on the focused field and paints its current state.
    /// Idempotent across focus churn (-= then +=).
    /// </summary>
    public static void ShowWhileFocusedAndUntyped(TextBox focused)
    {
        if (focused is not NumberField field)
            return;
        // Remove before add so repeated focus calls never stack a second handler.
        field.TextChanged -= OnTyped;
        field.LostKeyboardFocus -= OnLeft;
        field.TextChanged += OnTyped;
        field.LostKeyboardFocus += OnLeft;
        Paint(field);
    }

    /// <summary>
    /// True exactly while the field's placeholder is visible and painted with a background,
    /// i.e. while the field is in the selected state.
    /// </summary>
    internal static bool IsShownSelected(NumberField field)
    {
        TextBlock? tip = PlaceholderOf(field);
        return tip?.Background is not null && tip.IsVisible;
    }

    private static void OnTyped(object sender, TextChangedEventArgs e) => Paint((NumberField)sender);

    /// <summary>
    /// The subscription ends on focus loss. Paint then sees IsKeyboardFocused false and clears the
    /// background.
    /// </summary>
    private static void OnLeft(object sender, KeyboardFocusChangedEventArgs e)
    {
        var field = (NumberField)sender;
        field.TextChanged -= OnTyped;
        field.LostKeyboardFocus -= OnLeft;
        Paint(field);
    }

    private static void Paint(NumberField field)
    {
        TextBlock? tip = PlaceholderOf(field);
        if (tip is null)
            return;

        // All five conditions must hold. A null Text makes the length comparison false, so the
        // field reads as not selected.
        bool selected = field.IsKeyboardFocused && !field.IsReadOnly
                        && field.PlaceholderIsValue && field.Text?.Length == 0
                        && !string.IsNullOrEmpty(field.PlaceholderText);

        if (!selected)
        {
            tip.ClearValue(TextBlock.BackgroundProperty);
            return;
        }

        // Template.FindName returns the same named element every call, so the fill is a cloned
        // frozen brush rather than a write into the shared theme brush.
        System.Windows.Media.Brush? fill = field.SelectionBrush?.CloneCurrentValue();
        if (fill is null)
            return;
        // Opacity is set on the clone and then frozen. For example, SelectionOpacity 0.4 gives the
        // placeholder a fill at 40% of the selection colour.
        fill.Opacity = field.SelectionOpacity;
        fill.Freeze();
        tip.Background = fill;
    }

    private static TextBlock? PlaceholderOf(NumberField field)
        => field.Template?.FindName(PlaceholderPart, field) as TextBlock;
}
