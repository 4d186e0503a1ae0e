using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public static class HollowCoreWebShearCopy
{
    public const string ClosedCells =
        "The cut opens a core, so b spans the closed cells only, to the outer faces of their outermost webs.";

    /// <summary>
    /// The web name opens the sentence exactly as given.
    /// </summary>
    public static string OutermostWeb(string webName) =>
        $"{webName}, the narrower of the two edge webs, at its narrowest level.";

    public const string StatedDistanceFromMemberEnd =
        "Distance from the member end, as stated.";

    public const string ShearOnTheUnitAlone =
        "Shear under the loads on the unit alone (condition I).";

    public const string ShearOnTheComposite =
        "Shear under the loads on the composite section (condition II).";

    public const string CompositeSecondMoment =
        "Second moment of area of the composite section, the topping counted at its own E.";

    public const string CompositeFirstMoment =
        "First moment of the composite section above the centroid of the unit, about the centroid of the composite.";

    public const string StructuralToppingThickness =
        "Thickness of the structural topping.";

    public const string CriticalPointOnTheLine =
        "Lowest resistance on the 35° failure line.";

    public const string CriticalPointOverTheSection =
        "Lowest resistance over the section.";

    public const string CriticalPointFullyTransferred =
        "Lowest resistance with fully transferred prestress.";

    public const string SupportEdgeAtTheMemberEnd =
        "Member end assumed as the support edge.";

    public const string SupportEdgeAtTheInnerFace =
        "Inner edge of the support.";

    public const string FailureLine =
        "Cotangent of the 35° failure line.";
}

public abstract record HollowCoreWebShearReading
{
    /// <summary>
    /// Only the three nested records can derive from this, so a switch over the reading sees a
    /// closed set of cases.
    /// </summary>
    private HollowCoreWebShearReading() { }

    /// <summary>13.2(7), the upper expression: C75/85, the prescribed value.</summary>
    public sealed record Simplified : HollowCoreWebShearReading;

    /// <summary>The lower expression: C50, and C60/75 by interpolation, at the centroid, eq 6.4.</summary>
    public sealed record Eq64AtTheCentroid : HollowCoreWebShearReading;

    public sealed record General(
        ImmutableArray<GeneralTendonLayer> Layers,
        SupportEdge Edge) : HollowCoreWebShearReading
    {
        /// <summary>
        /// Set only inside this assembly and kept out of the positional parameters, yet record
        /// equality still compares it, by delegate reference.
        /// </summary>
        internal Func<Length, Torque?> MomentFromMemberEnd { get; init; }
    }
}

/// <summary>
/// One tendon layer, for 13.2(7) case c with the force supplied directly. What the
/// unit and the installation conditions leave of it, at its own level.
/// </summary>
public sealed record GeneralTendonLayer(Length Level, Force FinalForce);

/// <summary>
/// Where x is measured from. Figure 13.2 shows the member end; the text asks for the
/// inner edge of the support; where the member is set into a wall are the same.
/// </summary>
public abstract record SupportEdge
{
    /// <summary>
    /// The private constructor lets only the two nested records derive, so the switch in
    /// FromMemberEnd covers every case without a default arm.
    /// </summary>
    private SupportEdge() { }

    public sealed record AtTheMemberEnd : SupportEdge;

    public sealed record InnerFace(Length Distance) : SupportEdge;

    /// <summary>
    /// Zero when the member end is the edge, otherwise the stated distance; InnerFace of 100 mm
    /// gives 100 mm.
    /// </summary>
    public Length FromMemberEnd => this switch
    {
        AtTheMemberEnd    => Length.Zero,
        InnerFace innerFace => innerFace.Distance,
    };
}
