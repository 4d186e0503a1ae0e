using System.Windows;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>Maps a show flag to the element visibility: shown, or collapsed out of the layout.</summary>
public static class VisibilityExtensions
{
    public static Visibility ToVisibility(this bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;
}
