using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>A design case's SLS stress verification outcome; exactly one of its two outcomes per case.</summary>
public abstract record SlsCaseOutcome
{
    /// <summary>
    /// The private constructor closes the hierarchy to the nested records, so a match on Evaluated
    /// and Withheld covers every outcome.
    /// </summary>
    private SlsCaseOutcome() { }

    /// <summary>
    /// A case the verification evaluated: the converged cracked result the crack-width table reads.
    /// </summary>
    /// <param name="Field">The converged cracked run.</param>
    public sealed record Evaluated(StressAnalysisResult Field) : SlsCaseOutcome;

    /// <summary>
    /// A case withheld with its own reason and its own disclosure text. The text lives where the reason does, so a new reason cannot
    /// ship without one.
    /// </summary>
    public abstract record Withheld : SlsCaseOutcome
    {
        /// <summary>
        /// This closes the withheld reasons the same way: only the records nested here can derive
        /// from Withheld.
        /// </summary>
        private Withheld() { }

        /// <summary>The disclosure a case withheld with this outcome carries.</summary>
        public abstract string DisclosureReason { get; }

        /// <summary>
        /// The cause clause naming the reason behind this outcome, for the row's caveat.
        /// </summary>
        public abstract string Cause { get; }

        /// <summary>
        /// The row's caveat naming the withheld cases THIS outcome holds. Takes the names rather than the cases: the cases the caveat
        /// names are only a subset, the ones of this outcome's type among the row's withheld cases, and a caller always has the names
        /// in hand.
        /// </summary>
        public abstract string RowCaveat(IEnumerable<string> withheldCaseNames);

        /// <summary>
        /// The row's caveats naming its withheld cases, one per cause so each case names its own cause: a row withholding both the
        /// cracked run's non-convergence and the grout's unsettling cracking holds two different removals, and naming only one would
        /// leave those cases' caveats dishonest. Throws on an empty list -- a row's caveat names at least one withheld case.
        /// </summary>
        public static string RowCaveatOf(IReadOnlyList<(string Name, Withheld Outcome)> withheld)
        {
            // Groups by concrete record type, so all cases withheld for one reason fall under one
            // cause, whatever a record's field values, such as a retained uncracked field.
            var byCause = withheld.GroupBy(t => t.Outcome.GetType()).ToList();
            // With a single group, the first entry's caveat speaks for every name, because all
            // entries share its type. Two or more groups get one clause per cause, each with that
            // group's names and its first entry's cause text.
            return byCause.Count switch
            {
                0 => throw new ArgumentException(
                    "A row's caveat names at least one withheld case.", nameof(withheld)),
                1 => withheld[0].Outcome.RowCaveat(withheld.Select(t => t.Name)),
                _ => SlsStressCopy.NotEvaluatedForEach(
                    byCause.Select(cause => (CaseNames.EachOnce(cause.Select(t => t.Name)),
                                             cause.First().Outcome.Cause))
                           .ToList()),
            };
        }

        /// <summary>
        /// Withheld because the iterative cracked analysis did not converge, leaving a partial state that must never be
        /// reported. The ULS is unaffected.
        /// </summary>
        /// <param name="RetainedUncrackedField">
        /// The uncracked-elastic trace the verification runs before the cracked one, retained as the audit trail; absent when the
        /// verification ends at the cracked run.
        /// </param>
        public sealed record WithheldNonConvergence(StressAnalysisResult? RetainedUncrackedField) : Withheld
        {
            public override string DisclosureReason =>
                "Not evaluated: cracked SLS analysis did not converge. ULS unaffected.";

            public override string Cause => "cracked SLS analysis did not converge";

            /// <summary>
            /// Non-convergence ignores the names and returns the fixed disclosure text, even when
            /// the row withholds several cases.
            /// </summary>
            public override string RowCaveat(IEnumerable<string> withheldCaseNames) => DisclosureReason;
        }

        /// <summary>
        /// Withheld because a duct-grout case's cracking did not settle, so the case's result is not reported. The verification keeps
        /// the other cases: their results are unaffected, which is why this is a case outcome.
        /// </summary>
        public sealed record WithheldUncrackedNonConvergence : Withheld
        {
            public override string DisclosureReason =>
                "Not evaluated: the duct grout's cracking did not settle.";

            public override string Cause => "the duct grout's cracking did not settle";

            public override string RowCaveat(IEnumerable<string> withheldCaseNames) =>
                SlsStressCopy.GroutCrackingDidNotSettleFor(CaseNames.EachOnce(withheldCaseNames));
        }
    }
}
