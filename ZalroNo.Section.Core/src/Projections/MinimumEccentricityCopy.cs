using System.Linq;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The user-visible copy for MinimumEccentricityMode, in one place so the selector, the settings page and any
/// message about an arm cannot disagree about what an arm is called. No select supplies these strings, so no
/// level interpolates into one and the copy cannot lie about the effective minimum.
///
/// Keyed exhaustively: adding an arm forces its copy to be written or the switch stops compiling, which is what
/// keeps an unimplemented arm from being selectable without anyone noticing. Offer only Options in a selector or
/// combo box, because they are exactly the arms marked selectable in MinimumEccentricityModes; an unimplemented
/// arm must not be offered.
/// </summary>
public static class MinimumEccentricityCopy
{
    /// <summary>
    /// Built once, when the type first initializes, in the order of Selectable. If Selectable ever
    /// includes an arm whose copy throws, initialization fails and every later use of this class
    /// throws as well, not just the selector.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlyList<MinimumEccentricityOption> Options =
        [.. MinimumEccentricityModes.Selectable.Select(m => new MinimumEccentricityOption(m, Name(m), ModeDescription(m)))];

    /// <summary>
    /// The setting's group header. Behind the select rather than interpolated into it: a level in the copy would
    /// publish a number this setting does not own and could contradict the real calculation.
    /// </summary>
    public const string SettingTitle = "Minimum eccentricity";

    /// <summary>
    /// The shared explanation, shown while nothing is hovered. No select carries it, so no level interpolates
    /// into it.
    /// </summary>
    public const string SettingDescription = "A compressed section is designed for a moment of at least $N_{Ed}$ × $e_0$, with $e_0$ = max(h/30, 20 mm). "
                                           + "Saved with the project.";

    /// <summary>
    /// The name shown for the mode.
    /// </summary>
    public static string Name(MinimumEccentricityMode mode) => mode switch
    {
        MinimumEccentricityMode.Resultant         => "Apply (default)",
        MinimumEccentricityMode.NotApplied => "Already included in my analysis",
        MinimumEccentricityMode.PerAxis => throw NotOffered(mode),
    };

    /// <summary>
    /// What the mode does, in terms bound to the rest of the card.
    /// </summary>
    public static string ModeDescription(MinimumEccentricityMode mode) => mode switch
    {
        MinimumEccentricityMode.Resultant                                => "The minimum moment acts along the direction of the moment you entered.",
        MinimumEccentricityMode.NotApplied        => "Your load combinations already cover geometric imperfections, second-order effects and imposed "
                                                                       + "deformations, so no minimum is added.",
        MinimumEccentricityMode.PerAxis                 => throw NotOffered(mode),
    };

    /// <summary>
    /// Returns the exception rather than throwing it, so the switch arms can use it as a throw
    /// expression. The message names the arm that reached it.
    /// </summary>
    private static System.InvalidOperationException NotOffered(MinimumEccentricityMode mode) =>
        new(
            $"MinimumEccentricityMode.{mode} is declared but not implemented, so it has no user-facing "
            + "copy. Offer MinimumEccentricityCopy.Options (the selectable arms), and when the behaviour ships, "
            + "write its copy here and flip MinimumEccentricityModes.IsSelectable.");
}
