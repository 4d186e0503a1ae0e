namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// One per-unit shadow-objective rate, read from the actual design's bound widget: the live EPD/LCC
/// amount when that widget holds a usable value, or the recorded default otherwise. Fail-loud — a missing
/// rate is a defect at the input layer, not a silent fall-through, so every consumer must shape this
/// structurally rather than assume a numeric value.
/// </summary>
public abstract record RateResolution
{
    /// <summary>
    /// The private constructor limits subtypes to the nested Resolved and Missing records. That
    /// keeps the two-callback abstract Match complete: every consumer must supply both arms and
    /// cannot read a number without handling Missing. A third nested case would force a change to
    /// the Match signature and to every caller.
    /// </summary>
    private RateResolution()
    {
    }

    /// <summary>
    /// Structural pattern-match dispatcher. Every subtype implements it, so a consumer handles each case
    /// explicitly.
    /// </summary>
    public abstract TResult Match<TResult>(Func<Resolved, TResult> resolved, Func<Missing, TResult> missing);

    /// <summary>Live value, or recorded default seeded into the dispatch context.</summary>
    public sealed record Resolved(double Value) : RateResolution
    {
        /// <inheritdoc />
        public override TResult Match<TResult>(Func<Resolved, TResult> resolved, Func<Missing, TResult> missing)
            => resolved(this);
    }

    /// <summary>
    /// A rate with neither a live value nor a defensible default to seed. Carries the inputs the gate
    /// reason needs (which fact is missing), then the user-actionable next step (where to inject or
    /// seed).
    /// </summary>
    public sealed record Missing(string Fact, string WayOut) : RateResolution
    {
        /// <inheritdoc />
        public override TResult Match<TResult>(Func<Resolved, TResult> resolved, Func<Missing, TResult> missing)
            => missing(this);

        /// <summary>Gate-reason shape: the missing fact, then the actionable next step.</summary>
        public string RunGateReason => $"{Fact} {WayOut}";
    }
}
