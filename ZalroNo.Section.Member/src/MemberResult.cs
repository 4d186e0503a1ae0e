using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>
/// Everything a span checks out to, end to end, as the pure record. It bundles the
/// stations, the per-stage diagrams, the self-weight along, the total weight (the bridging inputs,
/// each to its own loading edge, the split `SelfWeight`/`JointGrout`, then `Topping`),
/// the staging's ageing, the per-stage section arrays — each holding every station's geometry, both
/// checks, and the slenderness each stage's state produced — plus the named-age series (a deflection,
/// `Deflection`), the at-the-final-stages series (the frequent SLS only,
/// `FrequentDeflection`) and the final deflections. No at-first-placing series is held.
/// </summary>
/// <typeparam name="TState">The section-state type the `-based compute stage is stamped with — the
/// parity point; both comparison stores it, and parity holds when the
/// `Standard` and `ZalroNoSteel21`-stamped reports' records are equal.</typeparam>
public sealed record MemberResult<TState>(
    ImmutableArray<double> Sections_m,
    PerStage<StageDiagrams> Stages,
    SelfWeightAlong SelfWeight,
    SelfWeightAlong JointGrout,
    ToppingWeight Topping,
    PerStage<StageAgeing> Ageing,
    ImmutableArray<SectionResult<TState>> Sections,
    AtNamedAges<NamedAgeDeformation> NamedAges,
    AtTheFinalStages<FrequentDeflection> Frequent,
    FinalDeflections Deflections)
{
    /// <summary>Holds the driver's station-seeding thinned abscissae (min/eighth/quarter/midspan,
    /// deduplicated in order, metres from the start).</summary>
    public ImmutableArray<double> Sections_m { get; init; } = Sections_m;

    /// <summary>Stores the three per-stage diagrams — stage 1 SW, stage 2 joint grout, stage 3 SDL + LL —
    /// built by each stage's *construction moments*.</summary>
    public PerStage<StageDiagrams> Stages { get; init; } = Stages;

    /// <summary>Holds the pre-composite self-weight along the span (girder + panels + deck — `SelfWeight`),
    /// stage 1's uniform self-weight feed beside stage 2's `JointGrout`.</summary>
    public SelfWeightAlong SelfWeight { get; init; } = SelfWeight;

    /// <summary>Holds the pre-composite joint-grout self-weight along the span (stage 2's uniform feed).</summary>
    public SelfWeightAlong JointGrout { get; init; } = JointGrout;

    /// <summary>Holds the total topping weight (the per-member `Topping_m` of
    /// `ToppingSchedule.PerMember(Basis)`) — the construction-stage total weight, stored on the report
    /// and validated, so it is deliberately a ctor parameter rather than a derived property.</summary>
    public ToppingWeight Topping { get; init; } = Topping;

    /// <summary>Records each stage's age, duration, and child age (`Etas.Ctx.ages`).</summary>
    public PerStage<StageAgeing> Ageing { get; init; } = Ageing;

    /// <summary>Aggregates the per-stage section outcomes — each station's geometry, both checks, and
    /// every stage's reported slenderness value.</summary>
    public ImmutableArray<SectionResult<TState>> Sections { get; init; } = Sections;

    /// <summary>Holds the named-age series — a system-+-composite deflection (`Deflection`) at the child
    /// ages (28, 365) — together with the effective child-age
    /// modulus of elasticity (`0.85 × Etas.Ctx.Ec_child`).</summary>
    public AtNamedAges<NamedAgeDeformation> NamedAges { get; init; } = NamedAges;

    /// <summary>Carries the at-the-final-stages series — just the frequent SLS (`FrequentDeflection`:
    /// one panel disabled, ψ₁ = 0.3, LL at the frequent modulus).</summary>
    public AtTheFinalStages<FrequentDeflection> Frequent { get; init; } = Frequent;

    /// <summary>Holds the final deflections of the member.</summary>
    public FinalDeflections Deflections { get; init; } = Deflections;
}
