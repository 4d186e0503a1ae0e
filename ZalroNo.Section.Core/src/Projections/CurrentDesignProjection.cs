using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Core.Projections
{
    /// <summary>
    /// Turns a run into the <see cref="CurrentDesignCard"/>. Carrying nothing is the answer for
    /// every run that still has a row in hand: part of the section holds no column to regard yet, so
    /// it being held back is just it not being asked, and the card stays quiet for as long as that
    /// part remains. The card is whatever an ordinary run surface prints, and nothing else.
    /// </summary>
    public static class CurrentDesignProjection
    {
        /// <summary>
        /// The card to show for this run, or <c>null</c> where the answer is silence: a part of the
        /// section not yet asked of itself, or a clean result that covered none of this section's
        /// stated checks and so cannot be told apart from one that has no section at all.
        /// </summary>
        public static CurrentDesignCard Of(Models.DesignChecks.DesignCheckRun run)
        {
            // A missing run, or one still carrying a Capacity, is held back and gets no card for
            // as long as that lasts.
            if (run is null || run.Capacity != null)
            {
                return null;
            }

            var verdict = DesignRunVerificationProjection.Verify(run.Results);
            // A None verdict means nothing of this section was decided, so the card stays silent
            // rather than printing a pass.
            if (verdict == RunVerification.NothingVerified)
            {
                return null;
            }

            var listed = run.Results.Where(Lists).ToList();
            var governing = GoverningCheckProjection.Select(listed);
            // The governing check leads even when another row's utilization is higher; the rest
            // follow by descending utilization, e.g. governing 0.9 among 1.2 and 0.7 gives 0.9,
            // 1.2, 0.7.
            System.Collections.Generic.List<DesignCodes.Checks.DesignCheckResult> listedOrder = governing is not null
                ? [governing, .. listed.Where(result => result != governing).OrderByDescending(result => result.Utilization)]
                : listed.OrderByDescending(result => result.Utilization).ToList();

            // Only activated checks left off the card feed the foot line; inactive ones are never
            // reported.
            var remains = run.Results.Where(result => result.IsActivated && !listed.Contains(result)).ToList();
            var otherFailing = remains.Where(result => result.Status is DesignCodes.Checks.DesignCheckStatus.Fail).Select(result => result.DisplayName).ToList();
            var otherUnevaluated = DesignRunVerificationProjection.Unverified(remains);
            // Indexing a lookup at a key it lacks yields an empty sequence, so both the true and
            // the false groups are safe to read even when no listed check fails.
            var listedFailingByCause = listedOrder.Where(result => result.Status is DesignCodes.Checks.DesignCheckStatus.Fail).ToLookup(result => DesignCheckNarrativeProjection.StatesItsCause(result.Utilization), result => result.DisplayName);

            return new CurrentDesignCard(
                Verdict: verdict,
                Badge: CurrentDesignCopy.Badge(verdict),
                Tone: DesignRunVerificationProjection.Status(verdict),
                Layout: Layout(run.Inputs.State),
                Run: run,
                Checks: listedOrder.ToImmutableList(),
                FootLine: FootLine([.. listedFailingByCause[false]], [.. listedFailingByCause[true]], otherFailing, otherUnevaluated, listedOrder.Count is not 0));
        }

        // A check is listed on the card when the reinforcement resists it and it is judged on its
        // utilization.
        public static bool Lists(DesignCodes.Checks.DesignCheckResult result) =>
            Services.Design.ChecksTheReinforcementResists.Includes(result.CheckType)
            && DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(result);

        /// <summary>
        /// The bar layout as the words the printer writes it in, from the geometry and the
        /// reinforcement as they stand — the generator describes the bars it would place at the
        /// current inputs the same way it would describe any other candidate.
        /// </summary>
        private static string Layout(State.ApplicationState state) =>
            CurrentDesignCopy.Layout(
                state.Geometry.OverallWidth,
                state.Geometry.OverallHeight,
                Services.Design.ReinforcementCandidateGenerator.Describe(
                    state.Geometry,
                    state.Reinforcement,
                    state.Stirrups,
                    Services.Design.BarCoverRule.For(state, state.DesignCode.CreateDesignCode().NationalAnnex),
                    Services.Design.BarFaces.For(state)).OneLine);

        /// <summary>
        /// The foot line: first what the checks beside the listed ones come to — a failure, else one
        /// that could not be decided, else that the rest pass; then the listed checks that fail, those
        /// whose row states no cause set down apart from those whose row does.
        /// </summary>
        private static string FootLine(
            System.Collections.Generic.IReadOnlyList<string> listedFailing,
            System.Collections.Generic.IReadOnlyList<string> listedFailingForAStatedCause,
            System.Collections.Generic.IReadOnlyList<string> otherFailing,
            System.Collections.Generic.IReadOnlyList<UnverifiedRow> otherUnevaluated,
            bool anyListed)
        {
            // The first sentence is always present: a failing other check outranks an undecided
            // one, and the "other" wording is used only when the card lists any check.
            string[] lines =
            [
                otherFailing.Count is not 0
                    ? CurrentDesignCopy.Fail(otherFailing)
                    : otherUnevaluated.Count is not 0
                        ? CurrentDesignCopy.CouldNotBeChecked(otherUnevaluated)
                        : anyListed ? "Every other check passes." : "Every check passes.",
                .. listedFailing.Count is not 0
                    ? new[] { CurrentDesignCopy.MustComeDown(listedFailing) }
                    : [],
                .. listedFailingForAStatedCause.Count is not 0
                    ? new[] { CurrentDesignCopy.FailForTheReasonOnTheRow(listedFailingForAStatedCause) }
                    : [],
            ];
            // Every piece is its own sentence, so a single space separates them.
            return string.Join(" ", lines);
        }
    }
}
