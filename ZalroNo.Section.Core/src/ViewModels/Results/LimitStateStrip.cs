using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The Results screen's "how the member stands" strip: the run verdict in its opening
/// word, the tally, and one cell per limit state that has checks, in the tab order
/// (App_Result). Tally is absent when nothing ran.
/// </summary>
public sealed record LimitStateStrip(
    RunVerification Verification,
    string Word,
    string? Tally,
    string? Governs,
    IReadOnlyList<LimitStateCell> Cells)
{
    /// <summary>True when any limit state carries a reading; false while nothing has.</summary>
    public bool HasCells => Cells.Count > 0;

    /// <summary>Nothing has run yet: the strip's resting state (App_Result).</summary>
    public static readonly LimitStateStrip Empty = new(
        RunVerification.NothingVerified,
        "NOT RUN",
        Tally: null,
        Governs: null,
        Array.Empty<LimitStateCell>());

    /// <summary>
    /// Builds the strip from the run's judgments, the same judgments the panel lists, so
    /// the two can never contradict in screen (App_Result). <paramref name="verification"/>
    /// is the run verification projection's verdict; the opening word takes it as given
    /// rather than judging it again.
    /// </summary>
    public static LimitStateStrip Of(
        IReadOnlyList<DesignCheckRowViewModel> rows,
        RunVerification verification)
    {
        // Only the rows are checked; the verification is taken as given and never judged again
        // here.
        ArgumentNullException.ThrowIfNull(rows);

        // These are the checks that count as run for the tally, which adds the unverified rows to
        // them.
        var ran = rows.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization).ToList();
        var unverified = DesignRunVerificationProjection.Unverified(rows);
        var governing = GoverningCheckProjection.Select(rows);

        // Cells follow the declaration order of DesignCheckCategory, and a category with no rows
        // gets no cell, so the strip can have fewer cells than categories.
        var cells = System.Enum.GetValues<DesignCheckCategory>()
            .Select(category => rows.Where(row => row.Category == category).ToList())
            .Where(group => group.Count > 0)
            .Select(Cell)
            .ToList();

        // Unverified rows count both as run and as failed. For example, 5 judged rows with 1
        // failure and 2 unverified rows give 7 run and 3 failed.
        var checksRun = ran.Count + unverified.Count;
        var tallyFailed = ran.Count(row => row.Status == DesignCheckStatus.Fail) + unverified.Count;

        // A governing check is named only if it failed or nothing is unverified. A passing
        // governor never hides unverified rows. With no governor and no unverified rows, Governs
        // is null.
        return new LimitStateStrip(
            Verification: verification,
            Word: WordFor(verification),
            Tally: checksRun == 0 ? null : VerdictWords.Tally(checksRun, tallyFailed),
            Governs: governing is not null && (governing.Status == DesignCheckStatus.Fail || unverified.IsEmpty)
                ? LimitStateStripCopy.Governs(governing.DisplayName)
                : unverified.IsEmpty
                    ? null
                    : ResultsHeadlineCopy.CouldNotBeChecked(unverified),
            Cells: cells);
    }

    private static NotCheckedGroupKind? Group(DesignCheckRowViewModel row) =>
        NotCheckedPanelProjection.GroupOf(row.Result);

    /// <summary>
    /// One limit state's cell: the worst standing its checks reached, and the one check
    /// that produced it. A failure outranks a higher passing utilization; <c>Tooltip</c>
    /// carries the rest.
    /// </summary>
    private static LimitStateCell Cell(IReadOnlyList<DesignCheckRowViewModel> group)
    {
        // Every group has at least one row because empty groups are filtered out before Cell is
        // called.
        var category = group[0].Category;
        var title = LimitStateStripCopy.Title(category);
        var judged = group.Where(DesignCheckNarrativeProjection.IsJudgedOnItsUtilization).ToList();
        var measured = judged.Where(row => !DesignCheckNarrativeProjection.WithholdsFigureOnItsRow(row)).ToList();
        // A failed row wins over any passing row, even one with a higher utilisation. Among
        // failures, the highest utilisation is chosen.
        var failed = measured.Where(row => row.Status == DesignCheckStatus.Fail).MaxBy(row => row.Utilization);
        var hottest = failed ?? measured.MaxBy(row => row.Utilization);
        // These are activated rows that stand as information but still have a computed figure.
        // They are used only when nothing was measured.
        var carriesSwitchedOffness = group
            .Where(row => row.IsActivated && row.Standing is RowStanding.Information)
            .Where(row => DesignCheckNarrativeProjection.HasComputedUtilization(row.Status))
            .MaxBy(row => row.Utilization);

        // An unverified row outranks everything except a measured failure, and it is shown as a
        // failure with an empty bar.
        if (hottest?.Status != DesignCheckStatus.Fail
            && group.FirstOrDefault(DesignRunVerificationProjection.CouldNotBeChecked) is { } unverified)
        {
            // The check that could not be checked is what the strip reports, not a
            // neighbour that happened to run.
            return new LimitStateCell(
                Category: category,
                Title: title,
                Combination: null,
                Value: LimitStateStripCopy.Fails,
                ValueSetInMonospace: true,
                Failed: true,
                new StatusMark.Fail(),
                BarFill: 0,
                UtilizationBand.Fail,
                unverified.DisplayName,
                CouldNotBeCheckedTooltip(unverified))
            {
                Note = "could not be checked",
                Governing = unverified,
            };
        }

        // Some rows were judged, but every figure is withheld on its row. The cell names the
        // highest one and shows no number or bar.
        if (hottest is null && judged.MaxBy(row => row.Utilization) is { } attempted)
        {
            return new LimitStateCell(
                Category: category,
                Title: title,
                Combination: null,
                Value: "by test",
                ValueSetInMonospace: false,
                Failed: false,
                new StatusMark.None(),
                BarFill: 0,
                UtilizationBand.Neutral,
                attempted.DisplayName,
                Tooltip(attempted))
            {
                Governing = attempted,
            };
        }

        // An information-only figure is shown as a percentage with a neutral band and no bar, so
        // it never reads as a pass or a fail.
        if (hottest is null && carriesSwitchedOffness is { } governing)
        {
            return new LimitStateCell(
                Category: category,
                Title: title,
                Combination: Combination(category, governing),
                Value: DesignCheckNarrativeProjection.PercentText(governing.Utilization),
                ValueSetInMonospace: false,
                Failed: false,
                new StatusMark.None(),
                BarFill: 0,
                UtilizationBand.Neutral,
                governing.DisplayName,
                Tooltip(governing))
            {
                Governing = governing,
            };
        }

        // Nothing was measured. Governing stays unset, so clicking this cell opens the category's
        // tab rather than a check.
        if (hottest is null)
        {
            // For a not-run group the check text is empty, so the tooltip is empty too.
            var (figure, check) = Unmeasured(group);

            return new LimitStateCell(
                category,
                title,
                Combination: null,
                figure,
                ValueSetInMonospace: false,
                Failed: false,
                new StatusMark.None(),
                BarFill: 0,
                UtilizationBand.Neutral,
                check,
                AcceptsTheStrandsAsPlaced(group)
                    ? "Not checked: the strands are accepted as placed."
                    : check);
        }

        var failedRow = hottest.Status == DesignCheckStatus.Fail;
        // An unbounded utilisation has no bar length. It shows the row's own cell text, and the
        // tooltip adds the stated cause.
        if (hottest.Utilization is RowUtilization.Unbounded unbounded
            && DesignCheckNarrativeProjection.StatesItsCause(unbounded))
        {
            return new LimitStateCell(
                Category: category,
                Title: title,
                Combination: Combination(category, hottest),
                Value: hottest.UtilizationCell.Shown,
                ValueSetInMonospace: false,
                Failed: failedRow,
                failedRow ? new StatusMark.Fail() : new StatusMark.None(),
                BarFill: 0,
                hottest.Band,
                hottest.DisplayName,
                Tooltip(hottest) + ": " + InlineMathPlainText.Flatten(DesignCheckNarrativeProjection.UnboundedReason(unbounded, hottest)))
            {
                Governing = hottest,
                IsMeasured = true,
            };
        }

        // This is the ordinary case, and the only one where the bar is filled from the
        // utilisation.
        return new LimitStateCell(
            Category: category,
            Title: title,
            Combination: Combination(category, hottest),
            Value: DesignCheckNarrativeProjection.PercentText(hottest.Utilization),
            ValueSetInMonospace: true,
            Failed: failedRow,
            failedRow ? new StatusMark.Fail() : new StatusMark.None(),
            BarFill: hottest.Utilization.BarFill,
            hottest.Band,
            hottest.DisplayName,
            Tooltip(hottest))
        {
            Governing = hottest,
            IsMeasured = true,
        };
    }

    private static string? Combination(DesignCheckCategory category, DesignCheckRowViewModel row)
    {
        var combination = row.GoverningLoadCaseName;
        // Detailing never shows a combination. A null, empty or "-" name is treated as having no
        // combination.
        return category == DesignCheckCategory.Detailing || combination is not { Length: > 0 } || combination == "-" ? null : combination;
    }

    private static string CouldNotBeCheckedTooltip(DesignCheckRowViewModel row)
    {
        var caveat = row.Result.Disclosure?.Caveat;
        // With no caveat, the tooltip falls back to the generic could-not-be-checked wording,
        // built for this one row.
        if (caveat is null or { Length: 0 })
        {
            return ResultsHeadlineCopy.CouldNotBeChecked(
                DesignRunVerificationProjection.Unverified(new[] { row }));
        }

        return $"{row.DisplayName}, {ResultText.Clause(row.Ec2Paragraph)}: "
            + InlineMathPlainText.Flatten(caveat);
    }

    private static string Tooltip(DesignCheckRowViewModel row)
    {
        var combination = Combination(row.Category, row);
        return combination is null
            ? $"{row.DisplayName}, {ResultText.Clause(row.Ec2Paragraph)}"
            : $"{row.DisplayName}, {ResultText.Clause(row.Ec2Paragraph)}, {combination}";
    }

    private static bool AcceptsTheStrandsAsPlaced(IEnumerable<DesignCheckRowViewModel> group)
        => group.Any(row => row.IsActivated && row.Result.SwitchedOffBy is CheckSwitch.StrandDetailing);

    private static (string Figure, string Check) Unmeasured(
        IReadOnlyList<DesignCheckRowViewModel> group)
    {
        // Only activated rows are considered. If none are activated, the state reads as switched
        // off.
        var ran = group.Where(row => row.IsActivated).ToList();
        // "Accepted as placed" is tested before "switched off" so that it wins when both apply.
        if (AcceptsTheStrandsAsPlaced(ran))
        {
            return (LimitStateStripCopy.NotChecked, "Accepted as placed");
        }

        if (ran.Count == 0 || ran.All(row => Group(row) == NotCheckedGroupKind.SwitchedOff))
        {
            return (LimitStateStripCopy.NotChecked, "Switched off");
        }

        // A single not-run row takes precedence over any input gaps.
        if (ran.Any(row => row.Status == DesignCheckStatus.NotRun))
        {
            return ("not run", "");
        }

        // Rows can share a gap, so gaps are de-duplicated before counting.
        var gaps = ran
            .Where(row => Group(row) == NotCheckedGroupKind.WaitingOnInput)
            .Select(row => row.Result.MissingInput)
            .OfType<MissingInputGap>()
            .Distinct()
            .ToList();

        // One gap is named by its own heading. Several gaps are named together only when all of
        // them are SLS combinations. Waiting rows whose gap type is unknown still read as waiting.
        return gaps switch
        {
            [var gap] => (LimitStateStripCopy.NotChecked, NotCheckedPanelProjection.GapHeading(gap)),
            [] when ran.Any(row => Group(row) == NotCheckedGroupKind.WaitingOnInput) =>
                (LimitStateStripCopy.NotChecked, "Waiting on input"),
            [] => (LimitStateStripCopy.NotChecked, "Nothing to check"),
            _ when gaps.All(LimitStateStripCopy.IsSlsCombination) =>
                (LimitStateStripCopy.NotChecked, LimitStateStripCopy.NoSlsCombination),
            _ => (LimitStateStripCopy.NotChecked, "Waiting on input"),
        };
    }

    /// <summary>
    /// There is no default arm, so a verdict not listed here throws SwitchExpressionException.
    /// </summary>
    private static string WordFor(RunVerification verification) => verification switch
    {
        RunVerification.Verified => "PASSES",
        RunVerification.Failed => "FAILS",
        RunVerification.NothingVerified => "NOT RUN",
    };
}

/// <summary>
/// The limit-state strip's own copy table (App_Result).
/// </summary>
public static class LimitStateStripCopy
{
    /// <summary>What a limit state shows when an activated check on it owes nothing.</summary>
    public const string NotChecked = "not checked";

    /// <summary>The activated check's own result, spelled, which is never a pass.</summary>
    public const string Fails = "fails";

    /// <summary>
    /// Why a state's gap is an SLS combination the state has no home for
    /// (NA1_Contract): the state's one unmeasured run says so, and nothing borrowed
    /// from a neighbour rides beside it (App_Result).
    /// </summary>
    public const string NoSlsCombination = "No SLS combination";

    /// <summary>Why an activated check's passes are the tendons as they lie.</summary>
    public const string AcceptedAsPlaced = "Accepted as placed";

    /// <summary><c>{check} governs</c>: the strip's line saying where the figures come from.</summary>
    public static string Governs(string check)
    {
        return check + " governs";
    }

    /// <summary>
    /// True for the serviceability combinations: the kind of combination a state's
    /// cell has no home for.
    /// </summary>
    public static bool IsSlsCombination(MissingInputGap gap)
    {
        return gap is MissingInputGap.SlsQuasiPermanentCombination
            or MissingInputGap.SlsFrequentCombination
            or MissingInputGap.SlsCharacteristicCombination;
    }

    /// <summary>
    /// The limit-state cell's column head.
    /// </summary>
    public static string Title(DesignCheckCategory category) => category switch
    {
        DesignCheckCategory.ULS => "Ultimate",
        DesignCheckCategory.SLS => "Serviceability",
        DesignCheckCategory.Prestress => "Prestress",
        DesignCheckCategory.Detailing => "Detailing",
        DesignCheckCategory.CiriaC766 => "CIRIA C766",
    };
}
