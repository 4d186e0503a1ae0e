using System.Windows;
using System.Windows.Media.Imaging;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Applies the term-table figure a view model resolved onto the
/// <see cref="CodeFigure"/> that a view places beside its term rows.
/// </summary>
internal static class StandardTableFigures
{
    /// <summary>
    /// Shows <paramref name="figure"/> with its own image and caption, reports its
    /// popup, and reports its hover text, or clears all of these when there is none.
    /// </summary>
    /// <remarks>
    /// The hover text is carried by the figure rather than formed here,
    /// so every page that shows it says the same thing for the same figure.
    /// </remarks>
    public static void Apply(
        StandardTableFigure? figure,
        CodeFigure target,
        object? popup,
        Action<object?> setInfoContent,
        Action<string?>? setToolTip = null)
    {
        // The popup is passed on only when there is a figure, so the info content and the picture
        // clear together.
        Fill(target, figure);
        setToolTip?.Invoke(figure?.ToolTip);
        setInfoContent(figure is null ? null : popup);
    }

    /// <summary>
    /// Puts the figure's picture and caption on <paramref name="target"/>,
    /// or clears them when there is none.
    /// </summary>
    public static void Fill(CodeFigure target, StandardTableFigure? figure)
    {
        if (figure is null)
        {
            // Kind and Visibility are left as they were; only picture and caption clear.
            target.Source = null;
            target.Caption = null;
            return;
        }

        // new Uri(string) needs an absolute URI and throws UriFormatException for a relative one.
        target.Source = new BitmapImage(new Uri(figure.ImageUri));
        target.Caption = figure.Caption;

        //The figure's shape decides how the control sizes it.
        target.Kind = figure.IsWide ? CodeFigureKind.WideTable : CodeFigureKind.Table;
    }

    /// <summary>
    /// Shows the figure at <paramref name="imageUri"/> in the shape <paramref name="isWide"/> selects.
    /// </summary>
    /// <remarks>
    /// A null URI hides rather than points a control at nothing.
    /// </remarks>
    public static void Continue(CodeFigure target, string? imageUri, bool isWide)
    {
        // Collapsed also gives up the figure's layout space.
        target.Visibility = imageUri is null ? Visibility.Collapsed : Visibility.Visible;
        // Like Fill, a non-null imageUri must be absolute or this throws.
        target.Source = imageUri is null ? null : new BitmapImage(new Uri(imageUri));
        target.Kind = isWide ? CodeFigureKind.WideTable : CodeFigureKind.Table;
    }
}
