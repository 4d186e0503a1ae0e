using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// NA.2.5 — lower limit on concrete-wall vertical reinforcement.
/// </summary>
public abstract record WallMinimumVerticalReinforcement
{
    /// <summary>
    /// The private constructor closes the hierarchy to the two nested records, which is what lets
    /// Match treat its discard arm as unreachable.
    /// </summary>
    private WallMinimumVerticalReinforcement()
    {
    }

    /// <summary>A fraction of the gross concrete area, applying at all slenderness values.</summary>
    public sealed record AreaFraction(double AreaFactor) : WallMinimumVerticalReinforcement;

    /// <summary>For slenderness below <see cref="SlendernessLimit"/> the limit is waived.</summary>
    public sealed record WaivedBelowSlenderness(double SlendernessLimit, double AreaFactor) : WallMinimumVerticalReinforcement;

    /// <summary>Folds both cases so adding a third means touching every call site.</summary>
    public T Match<T>(
        Func<AreaFraction, T> areaFraction,
        Func<WaivedBelowSlenderness, T> waivedBelowSlenderness) =>
        this switch
        {
            AreaFraction case_ => areaFraction(case_),
            WaivedBelowSlenderness case_ => waivedBelowSlenderness(case_),
            _ => throw new UnreachableException()
        };
}
