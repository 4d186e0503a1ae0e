using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// The sentences that name how a moment resistance was found.
/// </summary>
public static class MomentCapacityMethodCopy
{
    public const string EccentricRegime =
        "Moment resistance was calculated numerically because combined axial force and bending has no single closed-form solution.";

    /// <summary>No force and no moment applied: nothing to find a moment about.</summary>
    public const string NothingToCheck = "This load case applies no axial force and no moment, so there is nothing to check";

    /// <summary>
    /// This is chosen when the moment about the other axis at failure is more than a tenth of a
    /// percent of the bending-axis moment.
    /// </summary>
    public const string InclinedNeutralAxis =
        "Moment resistance was calculated numerically because at failure the neutral axis of this section is "
        + "inclined to the bending axis, so the section also bends about the other axis.";

    /// <summary>
    /// This is the fallback both when there is no solved state and when the failure state is not
    /// coupled.
    /// </summary>
    public const string NumericallyIntegrated =
        "Moment resistance was found by numerically integrating the concrete and steel stresses over the section at failure.";

    /// <summary>Moments about both axes acting together.</summary>
    public static string BiaxialRegime(SectionAxisLetters axes) =>
        $"Moment resistance was calculated numerically because biaxial bending (moments about {axes.Horizontal} "
        + $"and {axes.Vertical} acting together) has no single closed-form solution.";
}
