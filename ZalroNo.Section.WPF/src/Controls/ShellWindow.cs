using System.Windows;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The base of the application's windows. The window draws its own caption (a <see cref="TitleBar"/>
/// in its content) under a <c>WindowChrome</c>; maximised, such a window reaches past the screen by
/// the resize frame, so its content is inset by <see cref="ClientInset"/> to stay on screen.
/// </summary>
public class ShellWindow : Window
{
    private static readonly DependencyPropertyKey ClientInsetPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(ClientInset), typeof(Thickness), typeof(ShellWindow),
            new PropertyMetadata(new Thickness()));

    public static readonly DependencyProperty ClientInsetProperty = ClientInsetPropertyKey.DependencyProperty;

    /// <summary>The inset of the content from the window's edges; zero unless maximised.</summary>
    public Thickness ClientInset => (Thickness)GetValue(ClientInsetProperty);

    protected override void OnStateChanged(EventArgs e)
    {
        var inset = WindowState == WindowState.Maximized
            ? SystemParameters.WindowResizeBorderThickness
            : new Thickness();
        SetValue(ClientInsetPropertyKey, inset);
        // The window's own border is what its template draws around the content.
        BorderThickness = inset;
        base.OnStateChanged(e);
    }
}
