/*
 * Holds the fixed sentences and sentence builders that explain how a section's pure axial
 * resistance was found: at the fully plastic state, by searching for a zero-moment strain state,
 * or by integrating the section's own stresses. Constants ending in Step or Provenance are short
 * labels, while the Note and Found texts are full sentences. Fragments that begin with a space are
 * meant to be appended straight after another sentence. The builders splice in numbers that are
 * already formatted as strings and do no formatting of their own.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

internal static class PureAxialCapacityCopy
{
    public const string FullyPlasticStep = "Axial resistance at the fully plastic state";
    public const string FullyPlasticProvenance = "Taken at the fully plastic state.";
    public const string ZeroMomentProvenance =
        "Taken at the strain state that carries the largest axial force with no moment about the elastic centroid.";

    public const string FoundBySearch =
        "Axial resistance was calculated numerically, by searching the strain states that carry no moment "
        + "about the elastic centroid.";

    public const string FoundByIntegration =
        "Axial resistance was found by integrating the section's own stress state, because its fibres do not "
        + "all sit at a single design strength that an area times strength sum could use.";

    public const string ZeroMomentNote =
        "Axial resistance is the largest force this section carries with no moment about its elastic centroid, "
        + "which is the axis applied moments are referred to.";

    public const string EveryFibreAtDesignStrength =
        "Axial resistance is the force carried with every fibre at its design strength.";

    public const string EveryFibreAtLimitingStrain =
        "Axial resistance is the force carried when every fibre has reached its limiting strain.";

    /// <summary>
    /// Only true for symmetric reinforcement, so it is the counterpart of the two asymmetric
    /// builders below.
    /// </summary>
    public const string ConcentricBecauseSymmetric =
        " The reinforcement is symmetric about the section's elastic centroid, so this state carries no "
        + "moment about it and the force is concentric.";

    /// <summary>
    /// The wording says "below", so the caller's drop should be a reduction, and all three values
    /// are inserted as given, units included.
    /// </summary>
    public static string BelowFullyPlastic(string drop, string fullyPlasticForce, string accompanyingMoment) =>
        $" That is {drop} below the resistance with every fibre at its design strength "
        + $"({fullyPlasticForce}), because bringing the section to that state also applies {accompanyingMoment} "
        + "about the same axis: the reinforcement is not symmetric about it.";

    /// <summary>
    /// Covers the case where no strain state carries this force with zero moment, so the text
    /// limits the resistance to that eccentricity.
    /// </summary>
    public static string EccentricFullyPlastic(string accompanyingMoment, string eccentricity) =>
        $" Reaching it also applies {accompanyingMoment} about the section's elastic centroid, an "
        + $"eccentricity of {eccentricity}, because the reinforcement is not symmetric about that "
        + "axis. No strain state carries this force with no moment about it, so treat the resistance as "
        + "available only if the force is introduced at that eccentricity.";

    /// <summary>
    /// Names the vertical axis as fixed text rather than taking the section's axis letters.
    /// </summary>
    public static string OutOfPlaneClause(string outOfPlaneMoment) =>
        " This state still applies " + outOfPlaneMoment + " about the vertical axis, because the "
        + "reinforcement is not symmetric across the width either.";
}
