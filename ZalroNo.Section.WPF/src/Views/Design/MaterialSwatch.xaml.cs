/*
 * Shows one of two elements, Bar or Concrete, chosen by the IsReinforcement dependency property.
 * Both the property's change callback and the constructor route through Show, so the default false
 * displays Concrete.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Design;

public partial class MaterialSwatch : UserControl
{
    public static readonly DependencyProperty IsReinforcementProperty =
        DependencyProperty.Register(nameof(IsReinforcement), typeof(bool), typeof(MaterialSwatch),
            new PropertyMetadata(false, (d, e) => ((MaterialSwatch)d).Show((bool)e.NewValue)));

    public MaterialSwatch()
    {
        InitializeComponent();
        // The change callback does not fire for the default false, so without this call both
        // elements would keep their XAML visibility.
        Show(false);
    }

    public bool IsReinforcement { get => (bool)GetValue(IsReinforcementProperty); set => SetValue(IsReinforcementProperty, value); }

    private void Show(bool isReinforcement)
    {
        Bar.Visibility = isReinforcement ? Visibility.Visible : Visibility.Collapsed;
        Concrete.Visibility = isReinforcement ? Visibility.Collapsed : Visibility.Visible;
    }
}
