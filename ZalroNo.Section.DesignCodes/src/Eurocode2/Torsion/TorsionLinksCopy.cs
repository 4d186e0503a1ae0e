/*
 * Holds the explanation sentences for how T_Ed is split among sub-sections: fixed text when one
 * sub-section's links carry the whole torque, and text built around the stiffness-share clause of
 * the given TorsionClauses otherwise.
 */
using ZalroNo.Section.DesignCodes.Eurocode2;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

public static class TorsionLinksCopy
{
    public const string WholeTorqueOnOneSubSection =
        "Closed links in the other sub-sections are not counted, so these links carry the whole $T_{Ed}$.";

    public const string SubSectionCarriesTheWholeTorque =
        "Closed links in the other sub-sections are not counted, so this sub-section carries the whole $T_{Ed}$.";

    /// <summary>
    /// Doubled braces are literal braces in the interpolated string, so the output reads $T_{Ed}$.
    /// </summary>
    public static string StiffnessShareCageWiderThanEveryRectangle(TorsionClauses clauses) =>
        "The stirrups are wider than every sub-section they cross, so they are the closed links of none and "
        + $"$T_{{Ed}}$ is shared by stiffness ({clauses.StiffnessShare}).";

    public static string StiffnessShareCageEnclosesSeveralRectanglesEqually(
        TorsionClauses clauses
    ) =>
        "The stirrups enclose several sub-sections to the same extent, so they are the closed links of none "
        + $"and $T_{{Ed}}$ is shared by stiffness ({clauses.StiffnessShare}).";
}
