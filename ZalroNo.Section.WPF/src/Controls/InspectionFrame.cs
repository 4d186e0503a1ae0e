using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZalroNo.Section.Core.ViewModels.LoadCases;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Frames a preview while the load picker inspects a check: an accent edge round the content and, above it, what
/// is inspected and the way back out. Outside an inspection the content shows as it is.
/// </summary>
public sealed class InspectionFrame : ContentControl
{
    public static readonly DependencyProperty PickerProperty = DependencyProperty.Register(
        nameof(Picker), typeof(LoadGroupingPickerViewModel), typeof(InspectionFrame), new PropertyMetadata(null));

    public LoadGroupingPickerViewModel? Picker
    {
        get => (LoadGroupingPickerViewModel?)GetValue(PickerProperty);
        set => SetValue(PickerProperty, value);
    }

    public InspectionFrame()
    {
        Focusable = false;
        Template = FrameTemplate();
    }

    private static ControlTemplate FrameTemplate()
    {
        var inspecting = new Binding($"{nameof(Picker)}.{nameof(LoadGroupingPickerViewModel.IsInspecting)}")
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = new BooleanToVisibilityConverter(),
        };

        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(Picker)}.{nameof(LoadGroupingPickerViewModel.InspectionLabel)}") { RelativeSource = RelativeSource.TemplatedParent });
        label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        label.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);

        var leave = new FrameworkElementFactory(typeof(Button));
        leave.SetBinding(ContentControl.ContentProperty, new Binding($"{nameof(Picker)}.{nameof(LoadGroupingPickerViewModel.LeaveInspectionName)}") { RelativeSource = RelativeSource.TemplatedParent });
        leave.SetBinding(Button.CommandProperty, new Binding($"{nameof(Picker)}.LeaveInspectionCommand") { RelativeSource = RelativeSource.TemplatedParent });
        leave.SetValue(DockPanel.DockProperty, Dock.Right);
        leave.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));

        var bar = new FrameworkElementFactory(typeof(DockPanel));
        bar.SetValue(DockPanel.DockProperty, Dock.Top);
        bar.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 4, 8, 4));
        bar.SetBinding(UIElement.VisibilityProperty, inspecting);
        bar.AppendChild(leave);
        bar.AppendChild(label);

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        var edge = new FrameworkElementFactory(typeof(Border));
        edge.SetResourceReference(Border.BorderBrushProperty, "AccentFillColorDefaultBrush");
        edge.SetBinding(Border.BorderThicknessProperty, new Binding($"{nameof(Picker)}.{nameof(LoadGroupingPickerViewModel.IsInspecting)}")
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = new InspectingEdge(),
        });
        edge.AppendChild(content);

        var root = new FrameworkElementFactory(typeof(DockPanel));
        root.AppendChild(bar);
        root.AppendChild(edge);
        return new ControlTemplate(typeof(InspectionFrame)) { VisualTree = root };
    }

    /// <summary>A two-pixel edge while inspecting, none otherwise.</summary>
    private sealed class InspectingEdge : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value is true ? new Thickness(2) : new Thickness(0);

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
