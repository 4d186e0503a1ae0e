using System.Collections.Immutable;

using ZalroNo.Section.Member;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.MemberEngine;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// A ran member's numbers — every section's stage results, the stage diagrams, the load values,
/// and what the code covered once for the member. Built once from the engine's result and shared
/// by every cell of every member view; the only unit-dependent thing in it is <see cref="Units"/>.
/// </summary>
/// <remarks>
/// What is left of a carried state — the concrete stresses, the tendon stress, the crack — is
/// stated. The generic <see cref="Of{TState}"/> takes those folding functions as arguments, so
/// reading a member needs nothing of the code that ran it.
/// </remarks>
/// <param name="Length_m">The member's length — the largest section position.</param>
/// <param name="Sections">One record per section the engine placed, in position order.</param>
/// <param name="Diagrams">The same stage chain along the member — the stage diagrams.</param>
/// <param name="SelfWeight">The self weight along the member.</param>
/// <param name="JointGrout">The joint grout along the member.</param>
/// <param name="Topping">The topping weight along the member.</param>
/// <param name="OncePerMember">What runs once per member.</param>
/// <param name="NotCovered">What the loaded code in force does not cover.</param>
public sealed record MemberReading(
    double Length_m,
    ImmutableArray<SectionReading> Sections,
    PerStage<StageDiagramReading> Diagrams,
    SelfWeightAlong SelfWeight,
    SelfWeightAlong JointGrout,
    ToppingWeight Topping,
    ImmutableArray<DesignCheckResult> OncePerMember,
    ImmutableArray<string> NotCovered)
{
    /// <summary>The per-metre units the values are shown in.</summary>
    public PerMetreUnits Units { get; init; } = PerMetreUnits.Total;

    /// <summary>The assumptions the run made.</summary>
    public ImmutableArray<Assumption> Assumed { get; init; } = ImmutableArray<Assumption>.Empty;

    /// <summary>
    /// Builds the reading from the engine's result — the same reading every viewer cell shows,
    /// so what is shown is what ran.
    /// </summary>
    public static MemberReading Of(SectionMemberResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // The generic builder leaves Units at Total and Assumed empty. The with expression sets
        // both here from this result's facts and assumptions, so slab strips get their own
        // per-metre units.
        return Of(
            result.Member,
            CrackOf,
            (state, stage) => state.PrestressForce_kN(stage),
            StressesOf,
            result.OncePerMember,
            result.NotCovered) with { Units = PerMetreUnits.For(result.Facts.IsSlabStrip), Assumed = result.Assumed };
    }

    /// <summary>
    /// Builds the reading from one ran member — its sections, its stage diagrams, its loads, and
    /// the things the code covers once for it — folding each section's carried state through
    /// the given functions: the crack, the prestress, and the concrete stress at the section's
    /// faces and at the strands.
    /// </summary>
    public static MemberReading Of<TState>(
        MemberResult<TState> member,
        Func<TState, SectionCrack?> crackOf,
        Func<TState, Stage, double> prestressOf,
        Func<TState, SectionStresses> stressesOf,
        ImmutableArray<DesignCheckResult> oncePerMember,
        ImmutableArray<string> notCovered)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(crackOf);
        ArgumentNullException.ThrowIfNull(prestressOf);
        ArgumentNullException.ThrowIfNull(stressesOf);

        // Length is read from the last placed position below, so an empty member must be rejected
        // here rather than fail on indexing.
        if (member.Sections_m.IsEmpty)
        {
            throw new ArgumentException("A ran member places at least one section.", nameof(member));
        }

        // The switch has no default arm, so a stage outcome of any other kind throws at runtime.
        // The cast gives every arm the common SectionAt type.
        var sections = member.Sections
            .Select(section => new SectionReading(section.X_m, PerStage.Of(stage => section.Stages[stage] switch
            {
                StageOutcome<TState>.Solved solved => (SectionAt)new SectionAt.Solved(
                    solved.Checks,
                    crackOf(solved.State),
                    prestressOf(solved.State, stage),
                    stressesOf(solved.State)),
                StageOutcome<TState>.Failed failed => new SectionAt.NotSolved(failed.Reason),
                StageOutcome<TState>.Skipped skipped => new SectionAt.Skipped(skipped.FailedIn),
                StageOutcome<TState>.NotChecked => new SectionAt.NotChecked(),
            }))).ToImmutableArray();

        // Diagrams are laid over the member's placed positions, Sections_m, with each stage's
        // chain.
        var diagrams = PerStage.Of(stage => StageDiagramReading.Of(member.Sections_m, member.Stages[stage]));

        // Length is the last position, which is the largest only because sections come in position
        // order; for positions 0, 3.5 and 7.2 it is 7.2.
        return new MemberReading(
            member.Sections_m[^1],
            sections,
            diagrams,
            member.SelfWeight,
            member.JointGrout,
            member.Topping,
            oncePerMember,
            notCovered);
    }

    // The chain's concrete stress at the section's two faces, and the tendon stress of the
    // lowest strand; null with no strand.
    private static SectionStresses StressesOf(SectionStageState state)
    {
        var chain = state.CarriedChain;
        var frame = state.Frame;

        // Index() keeps each strand's state-order index, so the lowest strand by Y_m picks its own
        // entry in chain.Tendons. This relies on Tendons following the same order. On equal
        // heights, MinBy keeps the first strand in state order.
        double? tendon = frame.StrandsInStateOrder.IsEmpty
            ? null
            : chain.Tendons[frame.StrandsInStateOrder.Index().MinBy(strand => strand.Item.Y_m).Index].Stress
                .Value.Megapascals;
        // Top and bottom are the frame's face heights, so a positive or negative stress keeps the
        // chain's sign convention.
        return new SectionStresses(
            chain.ConcreteStressAt_MPa(frame.Top_m),
            chain.ConcreteStressAt_MPa(frame.Bottom_m),
            tendon);
    }

    // The carried crack with the stage it set in; null while uncracked.
    private static SectionCrack? CrackOf(SectionStageState state) => state.Carried.Crack switch
    {
        CrackState.Uncracked => null,
        CrackState.Cracked cracked => new SectionCrack(cracked.Face, state.CrackSetIn(cracked.SetInStage)),
    };
}
