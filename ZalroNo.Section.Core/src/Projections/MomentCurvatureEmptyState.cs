using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Axial;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What the moment-curvature diagram says in the seat the curve would otherwise occupy, while there is no curve to plot.
/// </summary>
/// <remarks>
/// <para>A section reinforced with prestressing strands only gets its own subtitle, as the curve is not yet calculated for it.</para>
/// </remarks>
public sealed record MomentCurvatureEmptyState(string Heading, string Subtitle)
{
    /// <summary>
    /// A null whyNoCurve is handled like the missing-bars reason, and only those two cases consult
    /// the strand-only flag. Neither switch has a discard arm, so any other reason type or unlisted
    /// axial sense throws at run time.
    /// </summary>
    public static MomentCurvatureEmptyState For(bool hasStrandOnlyReinforcement, NoMomentCurvatureCurve whyNoCurve)
    {
        string subtitle = whyNoCurve switch
        {
            NoMomentCurvatureCurve.AxialForceReachesTheAxialResistance axialForceReachesTheAxialResistance =>
                axialForceReachesTheAxialResistance.Sense switch
                {
                    AxialSense.Tension =>
                        "The axial force reaches or exceeds the tension resistance of the section.",
                    AxialSense.Compression =>
                        "The axial force reaches or exceeds the compression resistance of the section.",
                },
            NoMomentCurvatureCurve.FailureCurvatureUndetermined =>
                "The curvature at which the section fails could not be determined at this axial force.",
            NoMomentCurvatureCurve.NoReinforcementBars or null =>
                hasStrandOnlyReinforcement
                    ? "The moment-curvature curve is not yet calculated for a section reinforced with prestressing strands only; add conventional reinforcement to view it."
                    : "Add reinforcement bars and select a load case to view M-κ",
        };

        // The heading is the same for every reason; only the subtitle varies.
        return new MomentCurvatureEmptyState("No moment-curvature curve available", subtitle);
    }
}
