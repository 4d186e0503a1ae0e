using System.Diagnostics;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// EN 1992-1-1 9.2.2(6) and (8): s_l,max = factor · d and s_t,max = factor · d ≤ cap. A national
// annex may instead take the depth as the distance between the bar centroids.
public abstract record BeamLinkSpacingLimits(double LongitudinalFactor, double TransverseFactor, Length TransverseCap)
{
    public T Match<T>(Func<Recommended, T> recommended, Func<OnReinforcementCentroidDistance, T> onReinforcementCentroidDistance) => this switch
    {
        Recommended r => recommended(r),
        OnReinforcementCentroidDistance c => onReinforcementCentroidDistance(c),
        _ => throw new UnreachableException(),
    };

    /// The EN values: 0.75·d for both spacings, the transverse one capped at 600 mm.
    public sealed record Recommended() : BeamLinkSpacingLimits(0.75, 0.75, Length.FromMillimeters(600));

    /// The national factors applied to the distance between the tension and compression bar centroids.
    public sealed record OnReinforcementCentroidDistance(double Longitudinal, double Transverse, Length Cap)
        : BeamLinkSpacingLimits(Longitudinal, Transverse, Cap);
}
