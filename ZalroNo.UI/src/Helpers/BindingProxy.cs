using System.Windows;

namespace ZalroNo.UI.Helpers;

/// <summary>
/// Freezable "binding proxy" that lets a <see cref="System.Windows.Data.Binding"/>
/// reach the DataContext of an enclosing scope from a node that does not
/// inherit that DataContext (toolbars, status bars, menus, popups and
/// similar hosts).
///
/// <para>
/// Usage — declare the proxy in the consumer scope's
/// <c>.Resources</c>:
///
/// <code>
/// &lt;Window.Resources&gt;
///     &lt;local:BindingProxy x:Key="AppGlobals.Proxy" Data="{Binding AppGlobals}"/&gt;
/// &lt;/Window.Resources&gt;
/// </code>
///
/// Then bind through it from inside the toolbar / statusbar / popup / etc:
///
/// <code>
/// &lt;ToolBar&gt;
///     &lt;Button Content="ENG"
///             Command="{Binding Data.Self.ToggleEngineeringMode,
///                              Source={StaticResource AppGlobals.Proxy}}"/&gt;
/// &lt;/ToolBar&gt;
/// </code>
///
/// The <see cref="DataProperty"/> DP is fed by a binding to the enclosing
/// scope's DataContext; descendant bindings then read the proxy's
/// <c>Data</c> property through <c>Source={StaticResource ...}</c>,
/// whatever hosts appear between proxy and consumer.
/// </para>
///
/// <para>
/// This is the same pattern as the externally documented
/// <c>BindingProxy</c> answered at
/// stackoverflow.com/q/4658765 ("Can I use bindings in toolbars?").
/// </para>
/// </summary>
public class BindingProxy : Freezable
{
    /// <summary>
    /// The object the proxy exposes to descendant bindings. The DataContext
    /// of the enclosing XAML scope should be bound to this DP.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(
            nameof(Data),
            typeof(object),
            typeof(BindingProxy),
            new PropertyMetadata(null));

    /// <summary>
    /// The wrapped data object. Descendant bindings reference this
    /// property via <c>{Binding Data.X, Source={...Proxy}}</c>.
    /// </summary>
    public object Data
    {
        // Keep these as plain GetValue/SetValue: XAML bindings write the dependency property
        // directly, so extra logic here would not run for bound values.
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Freezable needs a fresh instance of the same type here. Deriving from Freezable lets a proxy
    /// declared in Resources receive an inheritance context, so its Data binding resolves against
    /// the enclosing DataContext.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new BindingProxy();
}
