namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// What the Fix-levers pass did, as one value. Switching on it answers "why did nothing happen".
/// </summary>
public abstract record FixLeverRun
{
    /// <summary>
    /// The constructor is private, so only the records nested here can derive from this type. The
    /// set of outcomes is therefore closed, and a switch over these cases covers every value the
    /// pass can return.
    /// </summary>
    private FixLeverRun() { }

    /// <summary>A Check section never Fixes, so the pass declined before anything else.</summary>
    public sealed record NoLeversForThisCheck(ZalroNo.Section.DesignCodes.Checks.DesignCheckType Row) : FixLeverRun;

    /// <summary>Prestressed exclusion: this build's lever set is calibrated for RC only.</summary>
    public sealed record NotForPrestressedSections : FixLeverRun
    {
        /// <summary>
        /// The constructor stays public next to Instance, so callers may also write new(). This
        /// record has no fields, so value equality makes every instance equal to Instance. Compare
        /// with == or a type pattern, never by reference.
        /// </summary>
        public NotForPrestressedSections() { }

        /// <summary>The shared instance; the record's structural equality makes every value the same.</summary>
        public static NotForPrestressedSections Instance { get; } = new();
    }

    /// <summary>A Fix section's dimensions were missing or invalid, so there was nothing to work on.</summary>
    public sealed record NoSectionToCheck : FixLeverRun
    {
        /// <summary>
        /// As with the other field-less outcomes, a freshly built value equals Instance under
        /// record equality. Either form may be returned, and a reference comparison would tell them
        /// apart where == does not.
        /// </summary>
        public NoSectionToCheck() { }

        /// <summary>The shared instance; the record's structural equality makes every value the same.</summary>
        public static NoSectionToCheck Instance { get; } = new();
    }

    /// <summary>The baseline RUN itself stopped early (Failed or Impossible), e.g. Stop-at-first. No
    /// iteration is possible from a half-computed baseline, so the pass declined.</summary>
    public sealed record StoppedBeforeBaseline : FixLeverRun
    {
        /// <summary>
        /// This outcome carries no data, so every instance, whether new() or Instance, compares
        /// equal. Callers match it by type alone and learn nothing about which baseline stop caused
        /// the decline.
        /// </summary>
        public StoppedBeforeBaseline() { }

        /// <summary>The shared instance; the record's structural equality makes every value the same.</summary>
        public static StoppedBeforeBaseline Instance { get; } = new();
    }

    /// <summary>Nothing to do: the shown check row is not failing.</summary>
    public sealed record RowNotFailing(ZalroNo.Section.DesignCodes.Checks.DesignCheckType Row,
        ZalroNo.Section.DesignCodes.Checks.DesignCheckResult Baseline) : FixLeverRun;

    /// <summary>
    /// The pass ran: the design's own levers are exhausted, the section is in its cost-optimal
    /// corrected state, and the row may still fail.
    /// </summary>
    /// <param name="Row">The failing check row the pass worked on.</param>
    /// <param name="Baseline">The baseline run the row came from.</param>
    /// <param name="BaselineTakeoff">The baseline's takeoff, priced with the catalog and labour the
    /// trials read, so the total cost and the cost-to-fix are measured against the same prices.</param>
    /// <param name="Levers">
    /// The lever states from baseline to now, baseline first: each element is the state
    /// after one lever moved (a diameter swap or a count step), so element i+1 differs from element
    /// i by exactly one lever move. Every element is re-checked and re-priced whole as it stands.
    /// An empty array means no lever was available.
    /// </param>
    /// <param name="Tried">
    /// EVERY geometry that could have been the next step from where the run settled, each re-checked
    /// and re-priced on the same frame: at most <see cref="MaxTrialsPerKind"/> per lever kind (the
    /// bar ladder and each member-count bound), so the trials are the bounded local shape around the
    /// sizing, and always including the step taken when the run moved. Empty when none was available.
    /// </param>
    /// <param name="Order">
    /// Which switched element the iteration moved first. Recomputed with the geometry each sweep, so
    /// it can differ between consecutive <see cref="Levers"/> entries; it is reported once, for the
    /// whole run.
    /// </param>
    /// <param name="End">Why the sweep stopped.</param>
    public sealed record Ran(
        ZalroNo.Section.DesignCodes.Checks.DesignCheckType Row,
        ZalroNo.Section.Core.Models.DesignChecks.DesignCheckRun Baseline,
        ZalroNo.Section.Core.Models.Design.QuantityTakeoff BaselineTakeoff,
        System.Collections.Immutable.ImmutableArray<FixLever> Levers,
        System.Collections.Immutable.ImmutableArray<LeverTrial> Tried,
        LeverOrder Order,
        LeverRunEnd End) : FixLeverRun
    {
        /// <summary>Bar-ladder trials per member: the step up, then past it.</summary>
        public const int MaxLevers = 4;

        /// <summary>
        /// Trials kept per lever kind: the <see cref="MaxLevers"/> bar-ladder steps one way, then the
        /// member-count steps both ways. A bar with no headroom that way contributes nothing, so the
        /// bar set is 0..<see cref="MaxLevers"/> steps where headroom exists and each count's just the
        /// step itself.
        /// </summary>
        public const int MaxTrialsPerKind = 6;

        /// <summary>Measured passes: the baseline (level 0) plus one per <see cref="Tried"/>
        /// entry, each a full code-faithful check and domain design.</summary>
        public int Passes => 1 + Tried.Length;
    }
}
