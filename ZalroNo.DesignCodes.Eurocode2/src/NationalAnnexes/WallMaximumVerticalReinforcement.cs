using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// NA.2.6 — upper limit on concrete-wall vertical reinforcement.
/// </summary>
public abstract record WallMaximumVerticalReinforcement
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so Match's two cases cover
    /// every instance and the discard arm is never reached.
    /// </summary>
    private WallMaximumVerticalReinforcement()
    {
    }

    /// <summary>
    /// Gross concrete area multiplier for the limit.
    /// </summary>
    public abstract double AreaFactor { get; }

    /// <summary>Limit of <see cref="AreaFactor"/> outside laps, doubled at laps.</summary>
    public sealed record OutsideLapsDoubledAtLaps(double AreaFactor) : WallMaximumVerticalReinforcement
    {
        /// <summary>
        /// Redeclared so the positional parameter fulfils the abstract AreaFactor; with a factor of
        /// 0.04, the limit is 0.04 times gross area outside laps and 0.08 times at laps.
        /// </summary>
        public override double AreaFactor { get; } = AreaFactor;
    }

    /// <summary>Same factor at laps and outside laps.</summary>
    public sealed record SameAtLaps(double AreaFactor) : WallMaximumVerticalReinforcement
    {
        /// <summary>
        /// Redeclared for the same reason; here a factor of 0.04 gives 0.04 times gross area both
        /// at laps and outside them.
        /// </summary>
        public override double AreaFactor { get; } = AreaFactor;
    }

    /// <summary>
    /// Folds the two cases so adding a third means touching every call site (the exhaustive-match guarantee).
    /// </summary>
    public T Match<T>(
        Func<OutsideLapsDoubledAtLaps, T> outsideLapsDoubledAtLaps,
        Func<SameAtLaps, T> sameAtLaps) =>
        this switch
        {
            OutsideLapsDoubledAtLaps case_ => outsideLapsDoubledAtLaps(case_),
            SameAtLaps case_ => sameAtLaps(case_),
            _ => throw new UnreachableException()
        };
}
