using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>The application-wide wait cursor while a window is being built: shown at once, cleared when the window
/// has drawn its first frame, or cleared by hand when building it failed.</summary>
public static class WaitCursor
{
    public static void Show() => Mouse.OverrideCursor = Cursors.Wait;

    /// <summary>Clears the cursor once <paramref name="window"/> has rendered its content.</summary>
    public static void UntilRendered(Window window)
    {
        void Rendered(object? sender, EventArgs e)
        {
            window.ContentRendered -= Rendered;
            Clear();
        }

        window.ContentRendered += Rendered;
    }

    public static void Clear() => Mouse.OverrideCursor = null;
}
