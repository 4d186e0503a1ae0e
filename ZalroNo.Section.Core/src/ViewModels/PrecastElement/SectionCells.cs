/*
 * Turns a member reading into drawing data along the member: one cell per section station, an eta
 * curve, runs of failing cells and per-section probe text. Sections are sorted by X_m before any
 * projection, so cells, curve points and zones run from the start of the member to its end.
 * ZonesOf pairs the cells produced by Of with sections by that same index. Ranking is left to
 * Leading and GoverningCheckProjection.Select, which are fed StagedCheck wrappers so each winner
 * keeps the stage it was read at. Checks that fail once per member are added to a stage's section
 * checks whenever a section's worst check is sought.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

#nullable enable

public static class SectionCells
{
    /// <summary>
    /// Builds one cell per section in station order, then widens each cell so that the cells tile
    /// the member between its first and last station.
    /// </summary>
    public static ImmutableArray<SectionCell> Of(
        MemberReading reading,
        Stage drawn,
        bool showsUtilisation)
    {
        ArgumentNullException.ThrowIfNull(reading);

        var sections = reading.Sections
            .OrderBy(section => section.X_m)
            .ToImmutableArray();

        var cells = sections
            .Select((section, i) => SectionCellProjection.CellFor(
                section,
                i,
                drawn,
                showsUtilisation))
            .ToArray();
        // Each cell reaches halfway to its neighbours; the end cells stop at their own station.
        for (var i = 0; i < cells.Length; i++)
        {
            // Stations at 0, 2 and 6 m give cells 0–1, 1–4 and 4–6. A lone station gives a cell of
            // zero width, and a reading with no sections gives no cells.
            cells[i] = cells[i] with
            {
                From_m = i == 0 ? cells[i].X_m : (cells[i - 1].X_m + cells[i].X_m) / 2,
                To_m = i == cells.Length - 1 ? cells[i].X_m : (cells[i].X_m + cells[i + 1].X_m) / 2,
            };
        }

        return cells.ToImmutableArray();
    }

    // The single governing check at one stage, with the section position it governs at.
    // null = no section has a solved check at that stage.
    public static double? GoverningX(MemberReading reading, Stage stage)
        => Governing(reading, stage)?.X;

    public static (double X, DesignCheckResult Check)? Governing(MemberReading reading, Stage stage)
    {
        ArgumentNullException.ThrowIfNull(reading);

        // Only sections solved at the given stage contribute, and once-per-member checks are not
        // added here. ToList fixes the StagedCheck instances, so the candidate that Leading
        // returns can be found again below.
        var solved = reading.Sections
            .SelectMany(section => section.Stages[stage] is SectionAt.Solved solved
                ? solved.Checks.Select(check => (X: section.X_m, Candidate: new StagedCheck(check, stage)))
                : Array.Empty<(double, StagedCheck)>())
            .ToList();

        var governing = solved
            .Select(entry => entry.Candidate)
            .Leading();
        if (governing is null)
        {
            return null;
        }

        // The match is by reference rather than by record equality, which could match a different
        // candidate that is equal by value. Matching the very instance keeps the X of the section
        // the winner came from.
        var (X, Candidate) = solved.First(entry => ReferenceEquals(entry.Candidate, governing));
        return (X, Candidate.Check);
    }

    // A section's single worst check over the stages up to the drawn one, with the stage it was read at.
    // null = there is no check to rank at any of those stages.
    public static (DesignCheckResult Check, ZalroNo.Section.Member.Stage Stage)? WorstBy(
        SectionReading section,
        ZalroNo.Section.Member.Stage drawn,
        ImmutableArray<DesignCheckResult> oncePerMember)
    {
        ArgumentNullException.ThrowIfNull(section);

        var worst = WorstStaged(section, drawn, oncePerMember);
        return worst is null ? null : (worst.Check, worst.Stage);
    }

    private static StagedCheck? WorstStaged(
        SectionReading section,
        ZalroNo.Section.Member.Stage drawn,
        ImmutableArray<DesignCheckResult> oncePerMember)
    {
        // Stages are walked in Stages.InOrder up to and including drawn. A stage at which this
        // section is not solved still contributes the member's failing once-per-member checks for
        // that stage.
        return Stages.InOrder
            .Where(stage => stage <= drawn)
            .SelectMany(stage =>
            {
                var solved = section.Stages[stage] as SectionAt.Solved;
                return (solved?.Checks ?? ImmutableArray<DesignCheckResult>.Empty)
                    .Concat(GoverningTable.FailingOncePerMemberIn(stage, oncePerMember))
                    .Select(check => new StagedCheck(check, stage));
            })
            .ToList()
            .Leading();
    }

    public static ImmutableArray<EtaPoint> CurveIn(MemberReading reading, ZalroNo.Section.Member.Stage stage)
    {
        ArgumentNullException.ThrowIfNull(reading);

        // A section with no check at the stage is left out, so the curve simply has no point at
        // its station.
        var samples = reading.Sections
            .OrderBy(section => section.X_m)
            .Select(section => (X: section.X_m, Check: WorstIn(section, stage, reading.OncePerMember)?.Check))
            .Where(entry => entry.Check is not null)
            .Select(entry => (entry.X, Check: entry.Check!))
            .ToList();

        // The ceiling never drops below 1.0. Measured ratios 0.6 and 1.3 give 1.3, and ratios that
        // are all below 1 give 1.0.
        var ceiling = samples
            .Select(entry => entry.Check.Utilization)
            .OfType<RowUtilization.Measured>()
            .Aggregate(1.0, (top, measured) => Math.Max(top, measured.Ratio));

        return samples
            .Select(entry =>
            {
                var measured = entry.Check.Utilization as RowUtilization.Measured;
                // A check without a measured ratio, or whose ratio is not to be shown, is plotted
                // at the ceiling, so it sits at the top of the curve rather than at zero.
                return new EtaPoint(
                    entry.X,
                    measured is not null && ZalroNo.Section.Core.Projections.DesignCheckNarrativeProjection.ShowsUtilization(
                            entry.Check.Status,
                            entry.Check.FlaggedUtilization,
                            entry.Check.Standing)
                        ? measured.Ratio
                        : ceiling,
                    entry.Check.DisplayName,
                    ResultText.Eta(entry.Check),
                    entry.Check.Utilization,
                    entry.Check.Status == DesignCheckStatus.NotCalculated
                        || MemberGap.CouldNotBeChecked(entry.Check));
            })
            .ToArray()
            .ToImmutableArray();
    }

    private static StagedCheck? WorstIn(
        SectionReading section,
        ZalroNo.Section.Member.Stage stage,
        ImmutableArray<DesignCheckResult> oncePerMember)
    {
        // This is the single-stage counterpart of WorstStaged, and the curve uses it to rank a
        // section at exactly one stage.
        var solved = section.Stages[stage] as SectionAt.Solved;
        return (solved?.Checks ?? ImmutableArray<DesignCheckResult>.Empty)
            .Concat(GoverningTable.FailingOncePerMemberIn(stage, oncePerMember))
            .Select(check => new StagedCheck(check, stage))
            .ToList()
            .Leading();
    }

    // A check paired with the stage it was read at, ranked as a governing candidate.
    private sealed record StagedCheck(
        DesignCheckResult Check,
        ZalroNo.Section.Member.Stage Stage) : IGoverningCandidate
    {
        /// <summary>
        /// Every member forwards to Check, so ranking sees only the check itself, while Stage
        /// travels along with the result.
        /// </summary>
        public bool IsActivated => Check.IsActivated;

        public DesignCheckStatus Status => Check.Status;

        public RowUtilization Utilization => Check.Utilization;

        public DesignCheckCategory Category => Check.Category;

        public DesignCheckType CheckType => Check.CheckType;

        public RowStanding Standing => Check.Standing;

        public string DisplayName => Check.DisplayName;

        public ZalroNo.Section.DomainObjects.Expressions.IPopupDesignResult Popup => Check.Popup;
    }

    // The runs of consecutive failing cells, each carried with the worst check over the run,
    // the stage that check was read at and the position where it peaks.
    public static ImmutableArray<FailZone> ZonesOf(MemberReading reading, ZalroNo.Section.Member.Stage drawn, ImmutableArray<SectionCell> cells)
    {
        ArgumentNullException.ThrowIfNull(reading);

        var sections = reading.Sections
            .OrderBy(section => section.X_m)
            .ToImmutableArray();

        var runs = new List<(SectionCell From, SectionCell To, StagedCheck Governs, double SpanX)>();
        var run = new List<(SectionCell Cell, SectionReading Section)>();
        // Cell i is paired with section i, which lines up when the cells come from Of for the same
        // reading, since both are sorted by X_m. The loop stops at the shorter of the two arrays.
        // A cell counts as failing only with a Fail band and a fill; any other cell closes the
        // open run.
        for (var i = 0; i < Math.Min(cells.Length, sections.Length); i++)
        {
            var cell = cells[i];
            if (cell is not null && cell.Band == UtilizationBand.Fail && cell.Fill is not null)
            {
                run.Add((cells[i], sections[i]));
                continue;
            }

            if (run.Count > 0)
            {
                Land();
            }
        }

        // A run still open when the reading ends is a run too.
        if (run.Count > 0)
        {
            Land();
        }

        var governs = GoverningCheckProjection
            .Select(runs.Select(zone => zone.Governs).ToList());

        // A zone spans from its first cell's From_m to its last cell's To_m, so failing cells 1–4
        // and 4–6 give a zone from 1 to 6. Governs marks the zone whose check wins across all
        // zones. HoldsTheMember marks a zone whose check is, by reference, one of the member's
        // failing once-per-member checks at its stage.
        return runs
            .Select(zone => new FailZone(
                From_m: zone.From.From_m,
                To_m: zone.To.To_m,
                Peak_m: zone.SpanX,
                // The check that failed there, at the stage it was read at.
                Check: zone.Governs.Check.DisplayName,
                Stage: zone.Governs.Stage,
                Eta: ResultText.Eta(zone.Governs.Check),
                Governs: ReferenceEquals(zone.Governs, governs),
                HoldsTheMember: GoverningTable.FailingOncePerMemberIn(zone.Governs.Stage, reading.OncePerMember)
                    .Any(check => ReferenceEquals(check, zone.Governs.Check))))
            .ToArray()
            .ToImmutableArray();

        // Closes the open run: its worst check gives the zone its stage and the position it peaks at.
        void Land()
        {
            // Each section's worst check is taken over every stage up to drawn, not only the drawn
            // stage, and sections with no check are skipped.
            var exceeds = run
                .Select(entry => (entry.Section.X_m, Staged: WorstStaged(entry.Section, drawn, reading.OncePerMember)))
                .Where(entry => entry.Staged is not null)
                .ToList();
            var peak = GoverningCheckProjection.Select(
                exceeds.Select(entry => entry.Staged!).ToList());
            // A run in which no section yields a check is dropped without a zone. The run is
            // cleared either way, so the next failing cell starts a new one.
            if (peak is not null)
            {
                runs.Add((
                    run[0].Cell,
                    run[^1].Cell,
                    peak,
                    exceeds.First(entry => ReferenceEquals(entry.Staged, peak)).X_m));
            }

            run.Clear();
        }
    }

    // The first stage up to the drawn one at which the section was not solved.
    public static ZalroNo.Section.Member.Stage? NotSolvedFrom(SectionReading section, ZalroNo.Section.Member.Stage drawn)
    {
        ArgumentNullException.ThrowIfNull(section);

        // The cast to a nullable stage makes FirstOrDefault return null when no stage is unsolved,
        // instead of the enum's default value, which would read as a real stage.
        return Stages.InOrder
            .Where(stage => stage <= drawn)
            .Select(stage => (ZalroNo.Section.Member.Stage?)stage)
            .FirstOrDefault(stage => section.Stages[stage!.Value] is SectionAt.NotSolved);
    }

    public static ProbeReading ReadingAt(SectionReading section, ZalroNo.Section.Member.Stage drawn, ImmutableArray<DesignCheckResult> oncePerMember)
    {
        // A probe reading exists only when no stage up to drawn is unsolved and a worst check was
        // found. Otherwise the result is null.
        if (NotSolvedFrom(section, drawn) is null
            && WorstBy(section, drawn, oncePerMember) is var (governing, stage))
        {
            return new ProbeReading(
                governing.DisplayName,
                stage,
                section.X_m,
                ResultText.Eta(governing));
        }

        return null;
    }

    // The probe text at a section: the stage it was not solved at, its worst check, or unmeasured.
    public static ImmutableArray<TextPart> Probe(SectionReading section, ZalroNo.Section.Member.Stage drawn, ImmutableArray<DesignCheckResult> oncePerMember)
    {
        // An unsolved stage takes precedence over any checks that earlier stages may carry.
        if (NotSolvedFrom(section, drawn) is { } stage)
        {
            return MemberDrawingCopy.ProbeNotSolved(section.X_m, stage);
        }

        if (WorstBy(section, drawn, oncePerMember) is { } worst)
        {
            return MemberDrawingCopy.Probe(section.X_m, worst.Check);
        }

        return MemberDrawingCopy.ProbeUnmeasured(section.X_m);
    }
}
