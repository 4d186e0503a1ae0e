/*
 * Assembles one grid's per-stage reading from a solved member, its section facts and a member
 * reading. Most fields are copied straight from the member. Governing checks, crack zones, checks
 * that did not run and sections that could not carry are built stage by stage through PerStage.Of.
 * At each stage, a section contributes checks only when that stage solved for it, and positions
 * where it failed with no equilibrium.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;
using ZalroNo.Section.Core.MemberEngine;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Everything one grid reads at each stage.</summary>
public sealed record StageGridReading(
    PerStage<StageAgeing> Ageing,
    AtNamedAges<NamedAgeDeformation> NamedAges,
    AtTheFinalStages<FrequentDeflection> Frequent,
    PerStage<DesignCheckResult> Governing,
	DesignCheckResult MemberGoverning,
    ImmutableArray<DesignCheckResult> OncePerMember,
    double NotionalSize_m,
    // Where the section opens along the member, one list per stage.
    PerStage<ImmutableArray<CrackZone>> Cracks,
    ImmutableArray<double> Sections_m,
    PerStage<StageDiagrams> Diagrams,
    SelfWeightAlong SelfWeight,
    SelfWeightAlong JointGrout,
    ToppingWeight Topping)
{
    // The checks that did not run, per stage, both at the sections and once
    // per member.
    public PerStage<ImmutableArray<MemberGap.CheckDidNotRun>> NotRun { get; init; } =
        PerStage.Of(_ => ImmutableArray<MemberGap.CheckDidNotRun>.Empty);

    // Sections that found no equilibrium, per stage, in section order.
    public PerStage<ImmutableArray<double>> CannotCarry_m { get; init; } =
        PerStage.Of(_ => ImmutableArray<double>.Empty);

    /// <summary>
    /// Builds the member reading from the same result passed in, so the generic overload gets a
    /// member and a reading that agree.
    /// </summary>
    public static StageGridReading Of(SectionMemberResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return Of(result.Member, result.Facts, MemberReading.Of(result));
    }

    /// <summary>
    /// The caller must pass a reading that belongs to the member, since governing rows mix the
    /// member's section checks with the reading's once-per-member checks.
    /// </summary>
    public static StageGridReading Of<TState>(
        MemberResult<TState> member,
        SectionFacts facts,
        MemberReading reading)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(facts);
        ArgumentNullException.ThrowIfNull(reading);
        // A stage's governing entry ranks checks from solved sections, each tagged with its
        // section position, together with that stage's once-per-member checks. MemberGoverning
        // takes the first row of the member-wide table, and stays null when that table is empty.
        return new StageGridReading(
            member.Ageing,
            member.NamedAges,
            member.Frequent,
            PerStage.Of(stage => GoverningTable.LeadingIn(
                stage,
                member.Sections.SelectMany(section => section.Stages[stage] is StageOutcome<TState>.Solved solved
                    ? solved.Checks.Select(check => new GoverningRow(
                        check,
                        new GoverningPlace.AtSection(stage, section.X_m)))
                    : Array.Empty<GoverningRow>()),
                reading.OncePerMember)),
            GoverningTable.Of(reading) is [var lead, ..] ? lead.Check : null!,
            reading.OncePerMember,
            facts.NotionalSize_m,
            PerStage.Of(stage => CrackZones.By(reading, stage)),
            member.Sections_m,
            member.Stages,
            member.SelfWeight,
            member.JointGrout,
            member.Topping)
		{
            // Section checks carry their position, and once-per-member checks carry a null
            // position. The section count goes in with them. CannotCarry_m lists section positions
            // in the member's section order.
            NotRun = PerStage.Of(stage => MemberGap.DidNotRun(member.Sections
                .SelectMany(section => section.Stages[stage] is StageOutcome<TState>.Solved solved
                    ? solved.Checks.Select(check =>
                        (check, (double?)section.X_m, stage))
                    : Array.Empty<(DesignCheckResult, double?, Stage)>())
                .Concat(GoverningTable.OncePerMemberIn(stage, reading.OncePerMember)
                    .Select(check => (check, (double?)null, stage))),
                member.Sections_m.Length)),
            CannotCarry_m = PerStage.Of(stage => ImmutableArray.ToImmutableArray(
                member.Sections
                    .Where(section => section.Stages[stage] is StageOutcome<TState>.Failed failed
                        && failed.Failure is SolveFailure.NoEquilibrium)
                    .Select(section => section.X_m)))
        };
    }
}
