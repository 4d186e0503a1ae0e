using System.Windows.Media;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Theming;

namespace ZalroNo.Section.WPF.Themes.Variants.Example;

/// <summary>
/// The variant's teal product accent, built from teal 300 to 700 with the
/// shared selection colors of each scheme.
/// </summary>
internal static class ExampleAccent
{
    private static readonly Color Teal300 = Color.FromRgb(95, 194, 188);
    private static readonly Color Teal400 = Color.FromRgb(46, 156, 150);
    private static readonly Color Teal500 = Color.FromRgb(23, 117, 111);
    private static readonly Color Teal600 = Color.FromRgb(20, 98, 94);
    private static readonly Color Teal700 = Color.FromRgb(16, 81, 78);

    /// <summary>
    /// The two schemes share their first three roles. Dark swaps the fourth, fifth and last roles
    /// for the lighter 300 and 400 teals, where light uses 600 and 500.
    /// </summary>
    public static readonly ProductAccent Accent = new(
        new AccentRoles(Teal600, Teal500, Teal700, Teal600, Teal500, AccentRamp.SelectionFillLight, AccentRamp.SelectionTextLight, Teal500),
        new AccentRoles(Teal600, Teal500, Teal700, Teal300, Teal400, AccentRamp.SelectionFillDark, AccentRamp.SelectionTextDark, Teal400));
}
