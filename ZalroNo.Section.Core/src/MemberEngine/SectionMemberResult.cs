using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>One <see cref="SectionMember"/>'s results: the member's analysis plus its <see cref="OncePerMember"/>
/// checks, bundled with its facts, what was drawn and what was assumed.</summary>
public sealed record SectionMemberResult
{
    /// <summary>
    /// Values is not a constructor parameter, so callers must set it in the initializer because it
    /// is required.
    /// </summary>
    public SectionMemberResult(
        MemberResult<SectionStageState> Member,
        ImmutableArray<DesignCheckResult> OncePerMember,
        SectionFacts Facts,
        SectionDrawings Drawings
    )
    {
        this.Member = Member;
        this.OncePerMember = OncePerMember;
        this.Facts = Facts;
        this.Drawings = Drawings;
        // Assumed starts empty and is only set afterwards through its init accessor.
        Assumed = [];
    }

    public MemberResult<SectionStageState> Member { get; init; }

    /// <summary>Whole-member checks.</summary>
    public ImmutableArray<DesignCheckResult> OncePerMember { get; init; }

    public SectionFacts Facts { get; init; }

    public SectionDrawings Drawings { get; init; }

    /// <summary>What was assumed instead of computed for this member.</summary>
    public ImmutableArray<PrecastElement.Assumption> Assumed { get; init; }

    /// <summary>The values the member's stages computed.</summary>
    public required SectionValues Values { get; init; }

    /// <summary>What the design of this member doesn't cover: the list for its kind of member, without the
    /// heat-curing line when it was heat cured with a rise, plus its topping assumptions when it has a topping,
    /// and the stages it is held at while the slabs are placed.</summary>
    public ImmutableArray<string> NotCovered
    {
        get
        {
            // Slab strips take the beam lists, not the slab ones.
            var notCovered = Facts.IsBeam || Facts.IsSlabStrip
                ? MemberCopy.NotCoveredOnABeam
                : MemberCopy.NotCoveredOnASlab;
            var toppingAssumptions = Facts.IsBeam || Facts.IsSlabStrip
                ? MemberCopy.ToppingAssumptionsOnABeam
                : MemberCopy.ToppingAssumptionsOnASlab;
            // There is no default arm, so any other HeatCuring value throws at runtime.
            ImmutableArray<string> notCured = Facts.HeatCuring switch
            {
                HeatCuring.NotStated => notCovered,
                HeatCuring.Rise => [.. notCovered.Where(line =>
                    line is not "Heat curing is not modelled."
                )],
            };
            ImmutableArray<string> allNotCovered = Facts.Topping is null
                ? notCured
                : [.. notCured, .. toppingAssumptions];
            if (Facts.HeldWhileTheSlabsArePlaced.IsEmpty)
            {
                return allNotCovered;
            }

            // All held stages go into one line, added last.
            return
            [
                .. allNotCovered,
                MemberCopy.HeldWhileTheSlabsArePlaced(
                    Facts.HeldWhileTheSlabsArePlaced.Select(stage => ResultText.Stage(stage))
                ),
            ];
        }
    }

    /// <summary>
    /// Yields only the four constructor values; Assumed and Values are left out.
    /// </summary>
    public void Deconstruct(
        out MemberResult<SectionStageState> Member,
        out ImmutableArray<DesignCheckResult> OncePerMember,
        out SectionFacts Facts,
        out SectionDrawings Drawings
    )
    {
        Member = this.Member;
        OncePerMember = this.OncePerMember;
        Facts = this.Facts;
        Drawings = this.Drawings;
    }
}
