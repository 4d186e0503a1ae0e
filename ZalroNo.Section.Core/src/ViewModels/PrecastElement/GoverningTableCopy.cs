using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using static ZalroNo.Section.DesignCodes.Checks.RowStanding;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Wordings the governing table labels its cells with, named once so the
/// view and the tests cannot drift.
/// </summary>
public static class GoverningTableCopy
{
    /// <summary>The member column's heading.</summary>
    public const string Member = "Member";

    /// <summary>Ultimate limit state — in the toggle and the heading.</summary>
    public const string Uls = "ULS";

    /// <summary>What the not-checked line names.</summary>
    public const string NotCovered = "Not covered by this check";

    /// <summary>The body the table shows when the run produced no checks.</summary>
    public const string NotRunBody = "The checks appear once the member runs.";

    /// <summary>
    /// The body the table shows while the run is still going — there are no
    /// checks yet.
    /// </summary>
    public const string RunningBody = "The checks appear when the run finishes.";

    /// <summary>
    /// The heading over the folded rows: the strongest of their absences,
    /// with the number of rows folded.
    /// </summary>
    public static string NotCheckedGroup(ImmutableArray<GoverningRow> folded)
    {
        // Rows with no absence are skipped before the strongest is chosen.
        Absence? strongest = Absence.Strongest(folded.Select(row => row.Absent)
            .OfType<Absence>());
        // Without any absence the heading is empty, so a count never shows without a reason. Three
        // folded rows read "<reason> (3)".
        return strongest is null
            ? ""
            : $"{ResultText.Absent(strongest)} ({folded.Length})";
    }

    /// <summary>Its label companion: the reason without the count.</summary>
    public static string NotCheckedLabel(ImmutableArray<GoverningRow> folded)
    {
        // Same selection as NotCheckedGroup, so the label and the heading always name the same
        // reason.
        Absence? strongest = Absence.Strongest(folded.Select(row => row.Absent)
            .OfType<Absence>());
        return strongest is null ? "" : ResultText.Absent(strongest);
    }

    /// <summary>The number of folded rows (invariant), empty when none.</summary>
    public static string NotCheckedCount(ImmutableArray<GoverningRow> folded) =>
        folded.IsEmpty ? "" : folded.Length.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// The marker on a check's row: where it is in the column's run (invariant).
    /// </summary>
    public static string Step(int? at, int of) =>
        at is null ? "" : string.Create(CultureInfo.InvariantCulture, $"{at} of {of}");

    /// <summary>
    /// One check as the flat line its row reads as: the usage and verdict,
    /// the combination and the place, then any notes in parentheses.
    /// </summary>
    public static string PlainLine(GoverningRowViewModel row)
    {
        // Fails before any member of the row is read.
        ArgumentNullException.ThrowIfNull(row);
        // Null unless the standing is Information; it decides whether "ok" gives way to the row
        // note.
        Information? own = row.Check.Standing as Information;
        // A gap at another section switches the verdict to the folded-run rules below.
        bool foldedRun = row.GapAtAnotherSection;
        // Order matters: the first true flag wins, so a failure outranks not-run, not-checked and
        // n/a. In a folded run only the row's own failure counts. An Information standing leaves
        // the verdict empty so its note can stand in its place.
        string verdict = foldedRun
            ? row.FailsItself ? "FAILS" : own is not null ? "" : "ok"
            : row.Fails && !row.CouldNotBeChecked ? "FAILS" :
            row.DidNotRun ? "not run" :
            row.CouldNotBeChecked ? "not checked" :
            row.IsNotApplicable ? "n/a" :
            row.PassesOnAnotherBasis ? row.Shown :
            own is not null ? "" : "ok";
        // The percent leads the verdict, unless it does not apply to the row.
        string usage = row.PercentDoesNotApply || row.PassesOnAnotherBasis
            || (row.DidNotRun && !foldedRun) || row.Percent.Length == 0
            ? "" : row.Percent + " ";
        // The place carries the position along the member where there is one.
        string where = row.XDoesNotApply || row.X.Length == 0
            ? row.Where : row.Where + " x=" + row.X;
        // The row note is cited only when the verdict is empty, so it never doubles a verdict. The
        // not-run reason is cited only for folded or unrun rows. Null and empty notes are dropped,
        // so the array holds no nulls.
        string[] cited = new string?[]
        {
            row.Reason,
            own is { } check && verdict.Length == 0
                ? InlineMathPlainText.Flatten(check.RowNote) : "",
            foldedRun || row.DidNotRun
                ? InlineMathPlainText.Flatten(row.NotRunWhy) : ""
        }.Where(note => note is { Length: > 0 }).ToArray()!;
        // Notes are joined with "; " inside one pair of parentheses, for example " (a; b)". There
        // is no suffix when none remain.
        string explained = cited.Length == 0 ? "" : " (" + string.Join("; ", cited) + ")";
        // Trim removes the percent's trailing space when the verdict is empty, and blank parts are
        // skipped so no doubled commas appear. For example, usage "82% " with verdict "ok",
        // combination "C1" and place "Support x=1.20" reads "82% ok, C1, Support x=1.20".
        return string.Join(", ", new[] { (usage + verdict).Trim(), row.Combination, where }
            .Where(part => !string.IsNullOrWhiteSpace(part))) + explained;
    }

    /// <summary>
    /// A check with the place to go to, as flat text. <c>located</c> comes
    /// from <see cref="Located"/>.
    /// </summary>
    public static string GoTo(string check, string located) =>
        check + ", go to " + located;

    /// <summary>A row's place, named: the stage and the position in metres.</summary>
    public static string Located(string stage,
        string x) =>
        string.Join(", ", new[] { stage, x.Length == 0 ? "" : "x\u00A0" + x + "\u00A0m" }
            .Where(part => part.Length > 0));

    /// <summary>The position part of <see cref="Located"/> on its own.</summary>
    public static string LocatedShort(string x) =>
        x.Length == 0 ? "" : "x\u00A0" + x + "\u00A0m";

    /// <summary>
    /// A count of checks, with the failing ones named when there are any.
    /// </summary>
    public static string Count(int checks, int failing) =>
        failing == 0 ? Checks(checks) : $"{Checks(checks)}, {failing} failing";

    /// <summary>
    /// Only exactly 1 takes the singular; 0 reads "0 checks".
    /// </summary>
    private static string Checks(int count) =>
        count == 1 ? "1 check" : $"{count} checks";

    /// <summary>
    /// The ULS row as the run line reads it: the governing combination where
    /// one governed, then the safety class, γd and the permanent part.
    /// </summary>
    public static string UlsLine(CombinationEquationKey? governing,
        string safetyClass, string gammaD, string permanent) =>
        governing is { } key
            ? $"{ResultText.Combination(key)} governs, {safetyClass}, γd {gammaD}, {permanent}"
            : $"ULS, {safetyClass}, γd {gammaD}, {permanent}";

    /// <summary>
    /// A row's name: its parts joined, leaving out the empty ones.
    /// </summary>
    public static string RowName(string name, string where,
        string combination, string x, string percent) =>
        string.Join(", ", new[] { name, where, combination, x.Length == 0 ? "" : "x " + x + " m", percent }
            .Where(part => part.Length > 0));

    /// <summary>
    /// A grid position in metres (invariant), to two decimals.
    /// </summary>
    public static string X_m(double x_m) => x_m.ToString("0.00",
        CultureInfo.InvariantCulture);

    /// <summary>
    /// The header line over the sections that stopped solving: how many,
    /// and the spans with the stage each ran from.
    /// </summary>
    public static string NotSolved(int sections,
        ImmutableArray<(double From, double To, Stage Check)> runs) =>
        (sections == 1 ? "1 section did not solve" : $"{sections} sections did not solve")
        + ": " + string.Join(", ", runs.Select(run => Span(run.From, run.To) + " from "
            + ResultText.Stage(run.Check))) + ". The table leaves out their checks "
        + "from that stage on.";

    /// <summary>One run's bounds: a point, or the span between them.</summary>
    private static string Span(double from_m, double to_m) => from_m == to_m
        ? PrecastElementCopy.Position(from_m)
        : PrecastElementCopy.Position(from_m, to_m);

}
