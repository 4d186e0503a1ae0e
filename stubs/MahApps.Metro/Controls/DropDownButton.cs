// Stand-in for MahApps.Metro's DropDownButton: a toggle button showing Content that opens its
// items in a popup below it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MahApps.Metro.Controls;

public class DropDownButton : ItemsControl
{
    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
        nameof(Content), typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded), typeof(bool), typeof(DropDownButton),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// The template is set here as a local value, so a Template setter in a Style has no effect on
    /// this stub, whereas MahApps takes this control's template from its theme style.
    /// </summary>
    public DropDownButton() => Template = BuildTemplate();

    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    private static ControlTemplate BuildTemplate()
    {
        var toggle = new FrameworkElementFactory(typeof(ToggleButton));
        toggle.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { RelativeSource = RelativeSource.TemplatedParent });
        toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsExpanded)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });

        var items = new FrameworkElementFactory(typeof(ItemsPresenter));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
        border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        border.AppendChild(items);

        var popup = new FrameworkElementFactory(typeof(Popup));
        popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
        popup.SetValue(Popup.StaysOpenProperty, false);
        popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsExpanded)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
        popup.AppendChild(border);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(toggle);
        root.AppendChild(popup);
        return new ControlTemplate(typeof(DropDownButton)) { VisualTree = root };
    }
}
