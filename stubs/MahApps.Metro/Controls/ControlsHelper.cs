// Stand-in for MahApps.Metro's ControlsHelper: the attached focus-border brush the BeamEC2 input
// regions set on their controls.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

public static class ControlsHelper
{
    public static readonly DependencyProperty FocusBorderBrushProperty = DependencyProperty.RegisterAttached(
        "FocusBorderBrush", typeof(Brush), typeof(ControlsHelper),
        new PropertyMetadata(null));

    public static Brush? GetFocusBorderBrush(DependencyObject element) => (Brush?)element.GetValue(FocusBorderBrushProperty);

    public static void SetFocusBorderBrush(DependencyObject element, Brush? value) => element.SetValue(FocusBorderBrushProperty, value);
}
