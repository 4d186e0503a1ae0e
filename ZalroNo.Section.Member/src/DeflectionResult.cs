using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects;

namespace ZalroNo.Section.Member;

/// <summary>
/// Deflection outcome for one material stage. The <see cref="Computed"/> subtype carries
/// the per-combination results; the <see cref="NotComputed"/> subtype records the
/// section positions that could not be solved; <see cref="NotChecked"/> marks a stage
/// whose deflection has not been evaluated.
/// </summary>
public abstract record StageDeflection
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so a match over Computed,
    /// NotComputed and NotChecked covers every case.
    /// </summary>
    private StageDeflection() { }

    /// <summary>
    /// Deflection results with the downward deflections and the per-combination results.
    /// </summary>
    public sealed record Computed(
        DeflectionAge Age,
        ImmutableArray<double> Downward_m,
        ImmutableArray<CombinationDeflection> Combinations
    ) : StageDeflection;

    public sealed record NotComputed(ImmutableArray<double> UnsolvedSections_m) : StageDeflection;

    /// <summary>
    /// Sentinel: the deflection has not been evaluated. Distinguishes "not checked"
    /// from "not solved" (<see cref="NotComputed"/>).
    /// </summary>
    public sealed record NotChecked : StageDeflection;
}

/// <summary>
/// Per-combination deflection result for one material stage. The <see cref="Computed"/>
/// subtype holds a retained <see cref="SurplusCurve"/> that is evaluated at the requested
/// position on demand; the <see cref="NotComputed"/> subtype records the section positions
/// that could not be solved for that combination.
/// </summary>
public abstract record CombinationDeflection
{
    private readonly MemberCombination _combination;

    /// <summary>
    /// The private constructor limits subtypes to Computed and NotComputed.
    /// </summary>
    private CombinationDeflection(MemberCombination combination) => _combination = combination;

    public MemberCombination Combination => _combination;

    /// <summary>
    /// Computed result; only created internally from a solved curve.
    /// </summary>
    public sealed record Computed : CombinationDeflection
    {
        private readonly ImmutableArray<double> _downward_m;
        private readonly SurplusCurve _curve;

        internal Computed(MemberCombination combination, SurplusCurve curve) : base(combination)
        {
            _curve = curve;
            // Downward_m is taken from the curve once, here, and cached. The curve is still kept
            // so that At can evaluate other positions later.
            _downward_m = curve.Downward_m();
        }

        public ImmutableArray<double> Downward_m => _downward_m;

        internal SurplusCurve Curve => _curve;

        /// <summary>
        /// The curve is evaluated again on every call, and nothing is cached per position.
        /// </summary>
        public DeflectionUnder At(double x_m) => Curve.At(x_m);
    }

    public sealed record NotComputed(MemberCombination Combination,
        ImmutableArray<double> UnsolvedSections_m) : CombinationDeflection(Combination);
}
