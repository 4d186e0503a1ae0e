using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The per-position analysis result type: a closed set of cases, so a
/// solved section position is a distinct concept from "analysis attempted
/// and failed" (<see cref="NotSolved"/>), from "skipped after a failed
/// stage" (<see cref="Skipped"/>) and from "not checked"
/// (<see cref="NotChecked"/>).
/// </summary>
public abstract record SectionAt
{
    private SectionAt()
    {
    }

    /// <summary>The position was analysed; all design-check results are
    /// included in <see cref="Checks"/>.</summary>
    public sealed record Solved(
        ImmutableArray<DesignCheckResult> Checks,
        SectionCrack? Crack,
        double Prestress_kN,
        SectionStresses? Stresses) : SectionAt;

    /// <summary>The analysis was attempted but could not be solved.</summary>
    public sealed record NotSolved(string Reason) : SectionAt;

    /// <summary>The position was skipped because the given stage failed.</summary>
    public sealed record Skipped(Stage FailedIn) : SectionAt;

    public sealed record NotChecked() : SectionAt;
}
