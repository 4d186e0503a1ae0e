using System.Windows;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// A zero-visual element used to reach a value from places outside the visual tree, where
/// relative-source bindings cannot find an ancestor. Place a BindingProxy in a
/// <c>Resources</c> dictionary, bind its <c>Data</c>, and reference it with
/// <c>Source={StaticResource ...}</c>.
/// </summary>
public class BindingProxy : Freezable
{
    /// <summary>
    /// The dependency property that carries the bound value.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy));

    /// <summary>
    /// Gets or sets the value bound through this proxy.
    /// </summary>
    public object Data
    {
        // Data is a dependency property so a Binding can target it. Because the proxy is a
        // Freezable, a proxy placed in Resources also picks up the inheritance context that
        // bindings outside the visual tree lack.
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Required by <see cref="Freezable"/>, which needs a parameterless instance factory.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();
}
