using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The member's choice of <see cref="CrackWidthStrainLevel"/>, phrased once for both surfaces
/// that show it: the Properties-rail switch that sets it and the Analysis Document line that
/// prints it back. Both read the name and the note from here, so the two cannot drift.
/// </summary>
public static class CrackWidthStrainLevelCopy
{
    /// <summary>The rail setting's own name, and the head its footnote groups under.</summary>
    public const string SettingTitle = "Strain read for Eq. 7.14";

    /// <summary>The option's short name, which the switch shows and the document prints inline.</summary>
    public static string Name(CrackWidthStrainLevel level) => level switch
    {
        CrackWidthStrainLevel.TensionSurface => "At the tension surface",
        CrackWidthStrainLevel.Reinforcement => "At the reinforcement",
    };

    /// <summary>
    /// This is handed to the caption as a method group, so the rail shows the note for whichever
    /// level is selected. With no discard arm, a level added to the enum throws here until it gets
    /// a note, and Name needs one too.
    /// </summary>
    private static string Note(CrackWidthStrainLevel level) => level switch
    {
        CrackWidthStrainLevel.TensionSurface =>
            "$(\\varepsilon_{sm} - \\varepsilon_{cm})$ is multiplied by $(h - x)/(d - x)$ "
            + "wherever Eq. 7.14 sets the crack spacing.",

        CrackWidthStrainLevel.Reinforcement =>
            "$(\\varepsilon_{sm} - \\varepsilon_{cm})$ is read at the steel, with no factor.",
    };

    /// <summary>
    /// Why the choice is left open: the standard defines the strain difference at the
    /// reinforcement and prints no factor that carries it anywhere else, and the crack width
    /// is compared with a requirement on calculated widths, where either level serves.
    /// </summary>
    public static readonly RailChoiceRationale Rationale = new(
        "Why the reinforcement",
        "EN 1992-1-1:2004 defines the strain difference of Eq. 7.9 at the reinforcement "
        + "and prints no factor that carries it anywhere else. SIS answers the same in "
        + "\"SS-EN 1992-1-1 - Karaktäristisk sprickbredd\" (2016-10-24): the calculated "
        + "crack width is best taken at the level of the reinforcement, and the level "
        + "matters little, because the width is compared with a requirement on "
        + "calculated widths, not with a measured crack. Where the steel lies in "
        + "several layers, SIS's \"SS-EN 1992 - Nivå för töjning\" checks the "
        + "requirement at the most tensioned layer, and $\\sigma_s$ is read at the "
        + "most strained bar here.\n\nWhere bars are widely spaced, or none lie in "
        + "the tension zone, Eq. 7.14 sets the crack spacing and Figure 7.2 draws the "
        + "width at the concrete surface. Choose the tension surface to carry "
        + "$(\\varepsilon_{sm} - \\varepsilon_{cm})$ out by $(h - x)/(d - x)$, with "
        + "$d$ to the most strained bar, as EN 1992-1-1:2023 Eq. (9.9) does; $w_k$ is "
        + "then larger by that factor. Closely spaced bars, sized by Eq. 7.11, read "
        + "the strain at the reinforcement either way.");

    /// <summary>
    /// The option it offers, one copy a rail switch and a document line both read.
    /// </summary>
    public static readonly RailChoiceCopy<CrackWidthStrainLevel> Rail = new(
        settingTitle: SettingTitle,
        ordered: new[] { CrackWidthStrainLevel.Reinforcement,
            CrackWidthStrainLevel.TensionSurface },
        name: Name,
        caption: new RailChoiceCaption<CrackWidthStrainLevel>.SelectedOption(Note))
    {
        // Rationale is declared above Rail, and static fields initialise in textual order, so it
        // is already set here. If it were moved below Rail, it would still be null when Rail is
        // built. The option list puts the reinforcement first, matching the rationale's heading.
        Rationale = Rationale,
    };
}
