using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Words for the choice the setting rail and the drawn section's
/// legend both show, so the two stay one wording.
/// </summary>
public static class UlsLoadPathCopy
{
    /// <summary>
    /// The setting's name on its heads-up line, so a screen reader announces the
    /// setting rather than the choice inside it.
    /// </summary>
    public const string SettingTitle = "ULS failure load path";

    /// <summary>
    /// The literal has no $ prefix, so $x_{Rd}$ and its braces are plain text. Making it
    /// interpolated would turn {Rd} into an expression.
    /// </summary>
    public const string SettingDescription =
        "Sets the utilisation ratio and the capacity point on the interaction diagrams for " +
        "every ULS combination, and the compression zone height $x_{Rd}$ wherever a " +
        "failure state is shown (ULS, accidental and EQU). Saved with the project.";

    private const string SavedWithProject =
        "Saved with the project.";

    /// <summary>
    /// The path's name, the same on the setting's rail and on
    /// what the section is drawn at.
    /// </summary>
    public static string Name(UlsLoadPath loadPath) => loadPath switch
    {
        UlsLoadPath.Proportional => "Proportional",
        UlsLoadPath.ConstantAxial => "Constant axial force",
    };

    /// <summary>
    /// What the path does, in the words the setting's own
    /// description uses for it.
    /// </summary>
    public static string PathDescription(UlsLoadPath loadPath) => loadPath switch
    {
        UlsLoadPath.Proportional => "N and M increase together to failure",
        UlsLoadPath.ConstantAxial => "N held at the design value, M increased to failure",
    };

    /// <summary>
    /// The line the drawn section names its load path with, set
    /// into the legend's state lines.
    /// </summary>
    public static string DrawnStateSummary(UlsLoadPath loadPath) =>
        $"Load path: {Name(loadPath)}";

    /// <summary>
    /// The dialog's shape of the path choice, so the wording and the
    /// two things it does stay one place.
    /// </summary>
    public static readonly RailChoiceCopy<UlsLoadPath> Rail = new(
        settingTitle: SettingTitle,
        ordered: [UlsLoadPath.Proportional, UlsLoadPath.ConstantAxial],
        Name,
        caption: new RailChoiceCaption<UlsLoadPath>.SelectedOption(
            PathDescription));
}
