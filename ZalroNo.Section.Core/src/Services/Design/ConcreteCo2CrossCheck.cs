using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The concrete-vs-reinforcement cross-check: a
/// <see cref="ConcreteRateRow.Engineer"/>-priced packed replacement concrete
/// must not be quoted for a *different* grade than the one being re-designed.
/// </summary>
/// <remarks>
/// Deliberately a <b>notice</b>, never a failure: a wrong-grade quote is
/// wrong *advice*, not a blocked branch.
/// </remarks>
public static class ConcreteCo2CrossCheck {
    /// <summary>One factual sentence, or <c>null</c> when there is no
    /// mismatch to report (Boverket/CEMBUREAU table rows carry no grade).</summary>
    public static string? Evaluate(ConcreteRateRow row, string? concreteGrade,
        ExposureClass projectExposure) => row.Match<string?>(
            boverket: _ => null,
            engineer: e => QuoteMismatch(e, concreteGrade));

    private static string? QuoteMismatch(ConcreteRateRow.Engineer row, string? concreteGrade) {
        var quotedFor = row.QuotedFor;
        // A quote with no grade has nothing to compare against. The comparison is exact and
        // case-sensitive, so differently spelled names for one grade are reported as a mismatch. A
        // null design grade against a quoted grade also counts as a mismatch.
        if (quotedFor is null || quotedFor == concreteGrade) return null;

        return DesignProposalsCopy.QuoteIsForAnotherGrade(quotedFor, concreteGrade);
    }
}
