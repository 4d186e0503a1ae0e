/*
 * Supplies the display text for the hollow-core web shear method setting: a title, a name and a
 * note for each method, and the source figures. Rail bundles these into one choice description,
 * passing Name and Note in as delegates so the labels and notes are computed per method.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.EN1168;

namespace ZalroNo.Section.Core.Projections;

public static class HollowCoreWebShearMethodCopy
{
    public const string SettingTitle = "Web shear tension expression";
    /// <summary>
    /// Note returns this line only for En1168General, so no other choice shows a note.
    /// </summary>
    public const string ChoiceLine = "General applies to uncracked regions.";

    /// <summary>
    /// The switch has no fallback arm, so a value other than the three listed throws
    /// SwitchExpressionException. A new method needs an arm here and in Name.
    /// </summary>
    public static string Note(HollowCoreWebShearMethod method)
        => method switch
        {
            HollowCoreWebShearMethod.En1168General => ChoiceLine,
            HollowCoreWebShearMethod.En1168Simplified => string.Empty,
            HollowCoreWebShearMethod.Eq64AtTheCentroid => string.Empty,
        };

    /// <summary>
    /// The arm order here does not set the display order, which comes from the list passed to Rail.
    /// </summary>
    public static string Name(HollowCoreWebShearMethod method) => method switch
    {
        HollowCoreWebShearMethod.En1168Simplified => "EN 1168 simplified",
        HollowCoreWebShearMethod.En1168General => "EN 1168 general",
        HollowCoreWebShearMethod.Eq64AtTheCentroid => "Eq. (6.4) at the centroid",
    };

    /// <summary>
    /// The figures the web shear expressions are drawn from, each under the title of the
    /// clause or table it is quoted from.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<StandardTableFigure> Sources =
    [
        new("pack://application:,,,/ZalroNo Section;component/Assets/EN1168_Clause4_3_3_2_2_1.png",
            Caption: "EN 1168 §4.3.3.2.2.1: General verification procedure",
            ToolTip: "Sources for the web shear expressions",
            IsWide: true),
        new("pack://application:,,,/ZalroNo Section;component/Assets/EN1168_Figure3.png",
            Caption: "EN 1168 §4.3.3.2.2.2, Figure 3",
            ToolTip: "The 35° failure line",
            IsWide: true),
        new("pack://application:,,,/ZalroNo Section;component/Assets/Pajari2005_Table6.png",
            Caption: "Pajari (2005), VTT Research Notes 2292, Table 6",
            ToolTip: "Pajari (2005), Table 6",
            IsWide: false),
    ];

    /// <summary>The choice's own reading: its three labels, with their notes and sources.</summary>
    public static readonly RailChoiceCopy<HollowCoreWebShearMethod> Rail = new(
        SettingTitle,
        [default, HollowCoreWebShearMethod.En1168General, HollowCoreWebShearMethod.Eq64AtTheCentroid],
        Name, new RailChoiceCaption<HollowCoreWebShearMethod>.SourceFigures(Note, Sources));
}
