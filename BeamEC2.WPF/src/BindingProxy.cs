using System.Windows;

namespace BeamEC2.WPF;

// To expose variables from any old random DataContext
public class BindingProxy : Freezable
{
    /// <summary>
    /// Freezable requires this override so WPF can clone the proxy; returning a new BindingProxy
    /// keeps clones of the same type.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();

    /// <summary>
    /// Data can hold any object and is set from XAML.
    /// </summary>
    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    // Using a DependencyProperty as the backing store for Data...
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
}
