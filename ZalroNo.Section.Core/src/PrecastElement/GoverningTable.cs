using System.Collections.Immutable;
using System.Runtime.InteropServices;

using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement {
    /// <summary>
    /// A design check and the place in the member where it was read: at a section and stage, or
    /// once for the whole member.
    /// </summary>
    public sealed record GoverningRow(DesignCheckResult Check, GoverningPlace Place) {
        /// <summary>
        /// The places at which this check did not run, as gathered by <see cref="GoverningTable.Of"/>;
        /// empty otherwise.
        /// </summary>
        public ImmutableArray<MemberGap.CheckDidNotRun> NotRunAtASection { get; init; }
            = [];

        /// <summary>Whether <see cref="NotRunAtASection"/> is non-empty.</summary>
        public bool SkippedAtASection => !NotRunAtASection.IsEmpty;

        /// <summary>Whether the check could not be checked at some place where it did not run.</summary>
        public bool UncheckedAtASection => NotRunAtASection.Any(gap => gap.CouldNotBeChecked);

        /// <summary>The check could not be checked, here or at some section.</summary>
        public bool CouldNotBeChecked => UncheckedAtASection || MemberGap.CouldNotBeChecked(Check);

        /// <summary>The row failed or could not be checked.</summary>
        public bool FailsOrCouldNotBeChecked => Fails || CouldNotBeChecked;

        /// <summary>
        /// The combination equation named by the governing load case; null when the name carries none.
        /// </summary>
        public CombinationEquationKey? Equation =>
            MemberCombinationNames.EquationOf(Check.GoverningLoadCaseName);

        /// <summary>The check failed.</summary>
        public bool Fails => Check.Status == DesignCheckStatus.Fail;

        /// <summary>The check's status marks it as not applicable.</summary>
        public bool IsNotApplicable => Check.Status is DesignCheckStatus.NotApplicable
            or DesignCheckStatus.OutOfRange;

        /// <summary>
        /// The check carries a utilization the report shows, as decided by
        /// <see cref="DesignCheckNarrativeProjection.ShowsUtilization"/>.
        /// </summary>
        public bool IsMeasured =>
            DesignCheckNarrativeProjection.ShowsUtilization(
                Check.Status,
                Check.FlaggedUtilization,
                Check.Standing);

        /// <summary>Why the utilization is not flagged; null when it is.</summary>
        public Absence? Absent =>
            Check.FlaggedUtilization
                ? null
                : Absence.Of(Check);

        /// <summary>
        /// A cause is given for the missing utilization, or the check did not run at some section.
        /// </summary>
        public bool DidNotRun => Absent is not null || SkippedAtASection;

        /// <summary>
        /// The check may apply: nothing is absent, or the absence is only that it was not computed
        /// or did not run.
        /// </summary>
        public bool CanApply => Absent switch {
            null or Absence.NotComputed or Absence.NotRun => true,
            Absence.DoesNotApply or Absence.NotStated => false,
        };
    }

    /// <summary>
    /// The governing-check table of a member: one row per check, at the place it governs, ordered
    /// worst-first.
    /// </summary>
    public static class GoverningTable {
        /// <summary>The stage given to checks that run once for the whole member.</summary>
        public const Stage OncePerMemberStage = Stage.FinalLong;

        /// <summary>
        /// One row per check, at the place it governs, in the table's worst-first order; each row
        /// lists where the check did not run.
        /// </summary>
        public static ImmutableArray<GoverningRow> Of(MemberReading reading) {
            // The guard runs before any grouping, so a null reading fails at once instead of
            // partway through the query.
            ArgumentNullException.ThrowIfNull(reading);
            // Each check's rows are grouped by type and display name, and one row is chosen per
            // group. The choice uses StandsForTheMember, not Rank, so a row that could not be
            // checked wins over any passing row, whatever that row's utilization. Ties fall to the
            // higher utilization, then the earlier stage, then the smaller position. For example,
            // two failures of 1.2 in the same stage, at 3.0 m and 1.0 m, keep the one at 1.0 m.
            // The gaps are gathered from every row in the group, not only the chosen one.
            return [.. Placed(reading)
                .GroupBy(Identity)
                .Select(rows =>
                    rows
                        .OrderBy(StandsForTheMember)
                        .ThenByDescending(Utilization)
                        .ThenBy(PlaceOrder)
                        .First() with { NotRunAtASection = MemberGap.DidNotRun(rows
                            .Select(Placed),
                            reading.Sections.Length) })
                .OrderBy(Rank)
                .ThenWorstFirst(row => row)
                .ThenBy(PlaceOrder)];
        }

        /// <summary>
        /// Every activated check at every solved section stage, followed by the once-per-member checks.
        /// </summary>
        public static IEnumerable<GoverningRow> Placed(MemberReading reading) {
            // This method returns a lazy query without an iterator, so the guard runs at the call.
            // The sections themselves are read only when the result is enumerated.
            ArgumentNullException.ThrowIfNull(reading);
            // Sections keep the reading's order, and each section's stages follow Stages.InOrder.
            // The once-per-member checks come after all section rows. The activation filter runs
            // after the concatenation, so inactive checks are dropped from both parts. They
            // therefore never reach the grouping or the gap count.
            return reading.Sections
                .SelectMany(section => Stages.InOrder
                    // A stage that did not solve confirms nothing there.
                    .SelectMany(stage => ((section.Stages[stage] as SectionAt.Solved)?.Checks.Select(
                        check => new GoverningRow(check, new GoverningPlace.AtSection(stage, section.X_m))))
                            ?? []))
                .Concat(reading.OncePerMember.Select(
                    check => new GoverningRow(check, new GoverningPlace.OncePerMember())))
                .Where(row => row.Check.IsActivated);
        }

        /// <summary>
        /// One section's activated checks at <paramref name="stage"/>, together with the failing
        /// once-per-member checks of that stage, worst first.
        /// </summary>
        public static ImmutableArray<GoverningRow> AtSection(
            SectionReading section,
            Stage stage,
            ImmutableArray<DesignCheckResult> oncePerMember) {
            // Only the section is guarded. A default once-per-member array is accepted and treated
            // as empty further down.
            ArgumentNullException.ThrowIfNull(section);

            // Any section state other than solved gives no rows for that stage rather than an
            // error.
            IEnumerable<GoverningRow> FromStage(Stage stage) =>
                (section.Stages[stage] as SectionAt.Solved)?.Checks.Select(
                    check => new GoverningRow(check, new GoverningPlace.AtSection(stage, section.X_m)))
                    ?? [];

            // Once-per-member checks join only for the once-per-member stage, and only when they
            // fail. A default array adds none. There is no place key after worst-first, so rows
            // that tie keep this concatenation order, because LINQ ordering is stable.
            return [.. FromStage(stage)
                .Concat(FailingOncePerMemberIn(stage, oncePerMember).Select(check =>
                    new GoverningRow(check, new GoverningPlace.OncePerMember())))
                .Where(row => row.Check.IsActivated)
                .OrderBy(Rank)
                .ThenWorstFirst(row => row)];
        }

        /// <summary>
        /// The leading check among the activated rows judged on their utilization that fail or are capacity
        /// ratios, the once-per-member checks of <paramref name="stage"/> included; null when there
        /// is none.
        /// </summary>
        public static DesignCheckResult? LeadingIn(
            Stage stage,
            IEnumerable<GoverningRow> atSections,
            ImmutableArray<DesignCheckResult> oncePerMember) => atSections
                .Concat(OncePerMemberIn(stage, oncePerMember)
                    .Select(check => new GoverningRow(check, new GoverningPlace.OncePerMember())))
                .Where(row => row.Check.IsActivated
                    && DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(row.Check)
                    && (row.Fails || GoverningCheckProjection.IsCapacityRatio(row.Check)))
                .OrderBy(Rank)
                .ThenByDescending(Utilization)
                .ThenBy(PlaceOrder)
                .FirstOrDefault()?.Check;

        /// <summary>
        /// The once-per-member checks when <paramref name="stage"/> is
        /// <see cref="OncePerMemberStage"/>; empty for the other stages.
        /// </summary>
        public static IEnumerable<DesignCheckResult> OncePerMemberIn(
            Stage stage,
            ImmutableArray<DesignCheckResult> oncePerMember) =>
                stage == OncePerMemberStage && !oncePerMember.IsDefault
                    ? oncePerMember
                    : [];

        /// <summary>The activated, failing checks of <see cref="OncePerMemberIn"/>.</summary>
        public static IEnumerable<DesignCheckResult> FailingOncePerMemberIn(
            Stage stage,
            ImmutableArray<DesignCheckResult> oncePerMember) =>
                OncePerMemberIn(stage, oncePerMember).Where(check =>
                    check is not null && check.IsActivated
                    && check.Status == DesignCheckStatus.Fail);

        /// <summary>
        /// The first ULS row whose combination equation is one of the ULS design equations; null
        /// when there is none.
        /// </summary>
        public static GoverningRow? GoverningUls(ImmutableArray<GoverningRow> rows) =>
            rows.FirstOrDefault(row =>
                row.Check.Category == DesignCheckCategory.ULS
                && row.Equation is CombinationEquationKey.Uls610a or CombinationEquationKey.Uls610b);

        /// <summary>The worse of two checks, by the same order that picks a check's governing row.</summary>
        internal static DesignCheckResult Worse(DesignCheckResult first, DesignCheckResult second) =>
            new DesignCheckResult[] { first, second }
                .Select(check => new GoverningRow(check, new GoverningPlace.OncePerMember()))
                .OrderBy(StandsForTheMember)
                .ThenByDescending(Utilization)
                .First()
            .Check;

        /// <summary>
        /// The key is the pair of type and display name. The same check read at every section
        /// merges into one row, while two checks of one type with different display names stay
        /// separate.
        /// </summary>
        private static (DesignCheckType Type, string DisplayName) Identity(GoverningRow row) =>
            (row.Check.CheckType, row.Check.DisplayName);

        /// <summary>The check, section position and stage of a row.</summary>
        private static (DesignCheckResult Check, double? X_m, Stage Stage) Placed(GoverningRow row) =>
            row.Place switch {
                GoverningPlace.AtSection at => (row.Check, at.X_m, at.Stage),
                GoverningPlace.OncePerMember => (row.Check, null, OncePerMemberStage),
            };

        /// <summary>
        /// Orders the rows so that those failing without a number of their own come after the
        /// others, then by descending utilization.
        /// </summary>
        internal static IOrderedEnumerable<TRow> ThenWorstFirst<TRow>(
            this IOrderedEnumerable<TRow> rows,
            Func<TRow, GoverningRow> row) =>
                rows
                    .ThenBy(each => FailsWithoutItsOwnNumber(row(each)))
                    .ThenByDescending(each => Utilization(row(each)));

        /// <summary>
        /// This is true only for a failing row whose utilization is unbounded for a stated cause.
        /// Because false sorts before true, such rows follow the other rows of the same rank. A
        /// null row or null check gives false.
        /// </summary>
        private static bool FailsWithoutItsOwnNumber(GoverningRow? row) =>
            row?.Fails == true
            && row.Check?.Utilization is RowUtilization.Unbounded { Cause: UnboundedCause.Stated };

        /// <summary>
        /// The order that picks a check's governing row: failing first, then unchecked, then
        /// information with a withheld figure, then the rest by <see cref="Rank"/>.
        /// </summary>
        private static int StandsForTheMember(GoverningRow row) => row switch {
            { Fails: true } => 0,
            _ when MemberGap.CouldNotBeChecked(row.Check) => 1,
            { Check.Standing: RowStanding.Information { Figure: InformationFigure.Withheld } } => 2,
            _ => Rank(row) + 2,
        };

        /// <summary>
        /// The table's rank of a row: failing, capacity ratio, judged, information, withheld figure,
        /// unmeasured, not applicable.
        /// </summary>
        private static int Rank(GoverningRow row) => row switch {
            { Fails: true } => 0,
            { CanApply: false } => 5,
            { Check.Standing.WithholdsFigure: true } => 3,
            { IsMeasured: false } => 4,
            _ when GoverningCheckProjection.IsCapacityRatio(row.Check) => 1,
            _ => row.Check.Standing switch {
                RowStanding.Judged => 2,
                RowStanding.Information => 3,
            },
        };

        /// <summary>The row's utilization, or zero when it is not measured.</summary>
        internal static RowUtilization Utilization(GoverningRow row) =>
            row.IsMeasured ? row.Check.Utilization : Unmeasured;

        /// <summary>Stage then position along the member; once-per-member rows come last.</summary>
        private static (int, double) PlaceOrder(GoverningRow row) => row.Place switch {
            GoverningPlace.AtSection at => ((int)at.Stage, at.X_m),
            GoverningPlace.OncePerMember => (Stages.InOrder.Length, 0d),
        };

        /// <summary>
        /// Rows without a shown utilization all compare as zero. Under the descending order they
        /// fall after measured rows with positive figures, and their order among themselves is left
        /// to the later keys.
        /// </summary>
        private static readonly RowUtilization Unmeasured = new RowUtilization.Measured(0);
    }
}
