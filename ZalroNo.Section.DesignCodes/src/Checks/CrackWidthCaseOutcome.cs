using System;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>Crack-width check over a load case. Every variant carries the case. The outcome is computed,
/// computed without a limit, settled, or not assessable. A closed sum — match, don't probe.</summary>
public abstract record CrackWidthCaseOutcome(Guid LoadCaseId, string LoadCaseName)
{
    /// <summary>
    /// Each variant overrides this to call exactly one handler with itself, so callers must supply
    /// all four. Adding a variant means adding a parameter here, which stops every existing caller
    /// from compiling rather than letting a case go unhandled.
    /// </summary>
    public abstract T Match<T>(Func<Computed, T> computed, Func<ComputedWithoutLimit, T> computedWithoutLimit,
        Func<Settled, T> settled, Func<NotSized, T> notSized);

    /// <summary>The crack width computed under a load at the given tension face.</summary>
    public sealed record Computed(Guid LoadCaseId, string LoadCaseName,
        CrackTensionFace Face, CrackWidthDesignResult Result)
        : CrackWidthCaseOutcome(LoadCaseId, LoadCaseName)
    {
        /// <summary>
        /// The handler gets the typed variant, so Face and Result are read without a cast.
        /// </summary>
        public override T Match<T>(Func<Computed, T> computed, Func<ComputedWithoutLimit, T> computedWithoutLimit,
            Func<Settled, T> settled, Func<NotSized, T> notSized) => computed(this);
    }

    /// <summary>The crack width computed at the given tension face without a limit to check it against.</summary>
    public sealed record ComputedWithoutLimit(Guid LoadCaseId, string LoadCaseName,
        CrackTensionFace Face, CrackWidthWithoutLimitResult Result)
        : CrackWidthCaseOutcome(LoadCaseId, LoadCaseName)
    {
        public override T Match<T>(Func<Computed, T> computed, Func<ComputedWithoutLimit, T> computedWithoutLimit,
            Func<Settled, T> settled, Func<NotSized, T> notSized) => computedWithoutLimit(this);
    }

    /// <summary>The case settled by a stated fact (fact carried).</summary>
    public sealed record Settled(Guid LoadCaseId, string LoadCaseName, string Fact)
        : CrackWidthCaseOutcome(LoadCaseId, LoadCaseName)
    {
        /// <summary>
        /// Only the settled handler runs; the other three are never invoked.
        /// </summary>
        public override T Match<T>(Func<Computed, T> computed, Func<ComputedWithoutLimit, T> computedWithoutLimit,
            Func<Settled, T> settled, Func<NotSized, T> notSized) => settled(this);
    }

    /// <summary>The crack width isn't assessable for this case (reason carried).</summary>
    public sealed record NotSized(Guid LoadCaseId, string LoadCaseName, string Reason)
        : CrackWidthCaseOutcome(LoadCaseId, LoadCaseName)
    {
        public override T Match<T>(Func<Computed, T> computed, Func<ComputedWithoutLimit, T> computedWithoutLimit,
            Func<Settled, T> settled, Func<NotSized, T> notSized) => notSized(this);
    }
}
