using System.Collections.Immutable;
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The SLS stress verification's actual outcome for every design case, so a reader distinguishes a
/// case the check passed from a case it withheld. Each design case carries a <see cref="SlsCaseOutcome"/>: evaluated cases
/// carry the <see cref="SlsCaseOutcome.Evaluated.Field"/> trace the crack-width table reads, withheld cases carry a self-contained
/// reason. The check's verdict, its reason strings and <see cref="Evaluated"/> are all derived from this one record, so they
/// cannot disagree about which cases were evaluated.
/// </summary>
public sealed record SlsStressResults(ImmutableDictionary<Guid, SlsCaseOutcome> Outcomes)
{
    /// <summary>
    /// Shared instance with no outcomes: Evaluated is empty and IsWithheld is false for every id.
    /// </summary>
    public static readonly SlsStressResults Empty = new(ImmutableDictionary<Guid, SlsCaseOutcome>.Empty);

    /// <summary>The cases the verification actually evaluated, keyed by id.</summary>
    public ImmutableDictionary<Guid, StressAnalysisResult> Evaluated =>
        Outcomes.Where(kv => kv.Value is SlsCaseOutcome.Evaluated)
                .ToImmutableDictionary(kv => kv.Key, kv => ((SlsCaseOutcome.Evaluated)kv.Value).Field);

    /// <summary>
    /// An id with no recorded outcome reads false here, the same as an evaluated case, so false
    /// does not mean evaluated.
    /// </summary>
    public bool IsWithheld(Guid caseId) => Outcomes.TryGetValue(caseId, out var outcome) && outcome is SlsCaseOutcome.Withheld;
}
