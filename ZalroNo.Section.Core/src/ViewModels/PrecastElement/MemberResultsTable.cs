using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using static ZalroNo.Section.DesignCodes.Checks.RowUtilization;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// 
/// every number the member tab charts also draws, one row per station, a number of dash where a
/// part is not run, and the same copy the section tables put on the clipboard
/// </summary>
/// <param name="Columns">The columns, the station first and the governing check last</param>
/// <param name="Rows">The checked stations, by station</param>
public sealed record MemberResultsTable(ImmutableArray<ResultsColumn> Columns, ImmutableArray<ResultsRow> Rows)
{
    /// <summary>
    /// Tolerance for matching a curve point to a checked station. A point at 2.5000000004 m counts
    /// as the section at 2.5 m; one at 2.500001 m does not.
    /// </summary>
    private const double SameStation_m = 1e-9;

    /// <summary>
    /// The table with no columns and no rows
    /// </summary>
    public static MemberResultsTable None { get; } =
        new(ImmutableArray<ResultsColumn>.Empty, ImmutableArray<ResultsRow>.Empty);

    /// <summary>
    /// The rows the caller picked, by station, with the header read over them, the text that goes
    /// on the clipboard and in the workbook, a tab between the figures and a new line after each
    /// line, a dash where a part is not run
    /// </summary>
    /// <param name="rows">The rows, in any order</param>
    /// <returns>All of them by station, or none of them but the header</returns>
    public string Copied(IEnumerable<ResultsRow> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);

        // The header always comes first. Each line, including the last, ends in CRLF, so an empty
        // selection gives the header line alone.
        return string.Concat([string.Join('\t', Columns.Select(column => column.Header)) + "\r\n", .. rows
            .OrderBy(row => row.Index)
            .Select(row => string.Join('\t', row.Cells.Select(cell => cell.Text)) + "\r\n")]);
    }

    /// <summary>
    /// The table the charts show, the numbers the two diagrams draw, and at the one station a
    /// reading is chosen for, read at that exact station
    /// 
    /// the stage is the one every other table uses, and the charts the ones the tab is already
    /// showing, read once
    /// </summary>
    /// <param name="reading">The checked sections</param>
    /// <param name="stage">The stage</param>
    /// <param name="charts">The diagrams the tab shows</param>
    /// <returns>The table</returns>
    public static MemberResultsTable Of(MemberReading reading, Stage stage, MemberDiagramCharts charts)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(charts);

        var units = reading.Units;
        var hover = charts.Hover;
        var envelope = hover.Envelope;
        // A stage that is not solved becomes null here. The array keeps the order of
        // reading.Sections, so solved[i] and crackWidths[i] belong to the section at index i.
        var solved = reading.Sections.Select(section => section.Stages[stage] as SectionAt.Solved).ToImmutableArray();
        var crackWidths = solved.Select(at => at is null ? null : CrackWidth_mm(at.Checks)).ToImmutableArray();
        // An optional column appears only when at least one station has a value for it. The row
        // builder below must add cells under the same conditions and in the same order, or cells
        // shift under the wrong headers.
        var hasStrands = solved.Any(at => at?.Stresses.LowestStrand_MPa is not null);
        var hasCrackWidth = crackWidths.Any(width => width is not null);
        // The deflection column follows the source that is drawn: the envelope when there is one,
        // otherwise the hover curve.
        var hasDeflection = envelope is null ? !hover.Deflection.IsEmpty : !envelope.Deflection.IsEmpty;

        var columns = ImmutableArray.CreateBuilder<ResultsColumn>();

        columns.Add(Figure("x", "x", "m", "Checked section along the member"));

        if (envelope is null)
        {
            columns.Add(Figure("M", "M", units.MomentLabel, "Bending moment for the selected combination or load"));
            columns.Add(Figure("V", "V", units.ForceLabel, "Shear under the selected case, peak magnitude at jumps"));
        }
        else
        {
            columns.Add(Figure("M max", "M_{\\mathrm{max}}", units.MomentLabel, "Upper bending moment envelope"));
            columns.Add(Figure("M min", "M_{\\mathrm{min}}", units.MomentLabel, "Lower bending moment envelope"));
            columns.Add(Figure("V max", "V_{\\mathrm{max}}", units.ForceLabel, "Upper shear force envelope"));
            columns.Add(Figure("V min", "V_{\\mathrm{min}}", units.ForceLabel, "Lower shear force envelope"));
        }

        columns.Add(Figure("P", "P", units.ForceLabel, "Prestress force at this stage"));
        columns.Add(Figure("σc,top", "\\sigma_{\\mathrm{c,top}}", "MPa", "Concrete stress at the top fibre under sustained load"));
        columns.Add(Figure("σc,bot", "\\sigma_{\\mathrm{c,bot}}", "MPa", "Concrete stress at the bottom fibre under sustained load"));

        if (hasStrands)
            columns.Add(Figure("σp", "\\sigma_{\\mathrm{p}}", "MPa", "Stress in the lowest strand under sustained load"));

        if (hasCrackWidth)
            columns.Add(Figure("wk", "w_{\\mathrm{k}}", "mm", "Crack width where a check ran"));

        if (hasDeflection)
            columns.Add(Figure("δ", "\\delta", "mm", "Deflection as plotted, upward positive"));

        columns.Add(new TextColumn("Governing check", "Governing check at this section"));
        // The header already carries its unit, so this column skips Figure and the symbol gets no
        // unit suffix.
        columns.Add(new FigureColumn("η (%)", "\\eta", "Utilisation of the governing check"));

        var rows = reading.Sections
            .Select((section, i) =>
            {
                var x_m = section.X_m;
                var at = solved[i];
                var cells = ImmutableArray.CreateBuilder<ResultsCell>();

                cells.Add(new ResultsCell(MemberDrawingCopy.Metres(x_m), x_m));

                if (envelope is null)
                {
                    // At a jump several points share one station. The moment takes the first of
                    // them.
                    cells.Add(Force(At(hover.Moment, x_m).Select(point => point.Y).FirstOrNull()));
                    // Shear takes the point with the largest magnitude and keeps its sign, so -40
                    // and 35 give -40. On a tie the earlier point wins.
                    cells.Add(Force(At(hover.Shear, x_m).Select(point => point.Y).MaxByOrNull(Math.Abs)));
                }
                else
                {
                    // When several envelope points share the station, the last one is used.
                    var moment = AtEnvelope(envelope.Moment, x_m);
                    var shear = AtEnvelope(envelope.Shear, x_m);

                    cells.Add(Force(moment?.Upper));
                    cells.Add(Force(moment?.Lower));
                    cells.Add(Force(shear?.Upper));
                    cells.Add(Force(shear?.Lower));
                }

                cells.Add(Force(at?.Prestress_kN));
                cells.Add(Stress(at?.Stresses.Top_MPa));
                cells.Add(Stress(at?.Stresses.Bottom_MPa));

                if (hasStrands)
                    cells.Add(Strand(at?.Stresses.LowestStrand_MPa));

                if (hasCrackWidth)
                    cells.Add(Formatted(crackWidths[i], "0.00"));

                if (hasDeflection)
                    cells.Add(Force(envelope is null
                        ? At(hover.Deflection, x_m).Select(point => point.Y).FirstOrNull()
                        : AtEnvelope(envelope.Deflection, x_m)?.Lower));

                // Only activated checks compete. With no solved stage or no activated check this
                // is null, and η stays empty.
                var governing = at?.Checks
                    .Where(check => check.IsActivated)
                    .Leading();

                // The switch has no default arm, so a SectionAt kind not listed here throws at run
                // time.
                cells.Add(section.Stages[stage] switch
                {
                    SectionAt.Solved => new ResultsCell(governing?.DisplayName ?? "n/a", null),
                    SectionAt.NotSolved or SectionAt.Skipped => new ResultsCell("not run", null),
                    SectionAt.NotChecked => new ResultsCell("n/a", null)
                });

                var eta = governing is null ? "" : ResultText.Eta(governing);

                cells.Add(new ResultsCell(
                    eta,
                    eta.EndsWith('%') && governing?.Utilization is Measured measured
                        ? measured.Ratio * 100.0
                        : null));

                // The row keeps its section index so that Copied can restore station order from
                // any selection.
                return new ResultsRow(i, x_m, cells.ToImmutable());
            })
            .ToImmutableArray();

        return new MemberResultsTable(columns.ToImmutable(), rows);
    }

    /// <summary>
    /// With name "σc,top" and unit "MPa" the header reads "σc,top (MPa)".
    /// </summary>
    private static FigureColumn Figure(string name, string symbol, string unit, string toolTip) =>
            new(name + " (" + unit + ")", MemberResultsTableCopy.Shown(symbol, unit), toolTip);

    private static IEnumerable<CurvePoint> At(ImmutableArray<CurvePoint> points, double x_m) =>
        points.Where(point => Math.Abs(point.X - x_m) <= SameStation_m);

    private static EnvelopeAt? AtEnvelope(ImmutableArray<EnvelopeAt> points, double x_m) =>
        points.LastOrDefault(point => Math.Abs(point.X - x_m) <= SameStation_m);

    /// <summary>
    /// This is the largest width among activated crack-width checks. Popups of other kinds are
    /// dropped, and with no width at all Max over nullable doubles gives null.
    /// </summary>
    private static double? CrackWidth_mm(ImmutableArray<DesignCheckResult> checks) =>
        checks.Where(check => check is { IsActivated: true, CheckType: DesignCheckType.SlsCrackWidth })
            .Select(check => check.Popup switch
            {
                CrackWidthDesignResult design_ => design_.W_k.Value.Millimeters,
                CrackWidthWithoutLimitResult no_limit_ => no_limit_.W_k.Value.Millimeters,
                _ => (double?)null
            })
            .Where(width => width is not null)
            .Max();

    private static ResultsCell Force(double? value) =>
        new(value.HasValue ? MemberDrawingCopy.Reading(value.Value) : "", value);

    private static ResultsCell Stress(double? value_MPa) =>
        Formatted(value_MPa, "0.00;-0.00;0.00");

    private static ResultsCell Strand(double? value_MPa) =>
        Formatted(value_MPa, "0");

    private static ResultsCell Formatted(double? value, string format)
    {
        // Negative zero compares equal to zero, so it is stored and printed as positive zero. A
        // null value stays null, because null == 0.0 is false.
        var normalized = value == 0.0 ? 0.0 : value;

        return new ResultsCell(normalized?.ToString(format, CultureInfo.InvariantCulture) ?? "", normalized);
    }
}

/// <summary>
/// The first value, and the value with the largest key, of a sequence that may be empty, null when
/// it is
/// </summary>
internal static class NullableSequence
{
    /// <summary>
    /// Returns the first value, or null when the sequence is empty.
    /// </summary>
    public static double? FirstOrNull(this IEnumerable<double> values)
    {
        foreach (var value in values)
            return value;

        return null;
    }

    public static double? MaxByOrNull(this IEnumerable<double> values, Func<double, double> key)
    {
        double? found = null;

        foreach (var value in values)
        {
            // A value replaces the current pick only when its key is strictly larger, so ties keep
            // the earlier value. A comparison with NaN is false, so a NaN key never replaces the
            // pick.
            if (found is { } best && !(key(value) > key(best)))
                continue;

            found = value;
        }

        return found;
    }
}

/// <summary>
/// The shelf entry and the words the clipboard, the workbook and a message box read
/// </summary>
public static class MemberResultsTableCopy
{
    public const string Action = "Table";
    public const string CopyTable = "Copy";
    public const string Export = "Export to Excel";
    public const string ExcelFilter = "Excel workbook (*.xlsx)|*.xlsx";
    public const string ExportFailed = "Could not export results";
    public const string Exported = "Excel workbook saved";
    public const string NoResults = "No results for this stage";
    public const string CopyTableTip = "Copy all rows and headers";
    public const string Copied = "Copied to clipboard";
    public const string ClipboardBusy = "Another program holds the clipboard. Try again.";
    public const string Name = "Results along the member";
    public const string X = "x";
    public const string XShown = "x";
    public const string Moment = "M";
    public const string MomentShown = "M";
    public const string Shear = "V";
    public const string ShearShown = "V";
    public const string MomentMost = "M max";
    public const string MomentMostShown = "M_{\\mathrm{max}}";
    public const string MomentLeast = "M min";
    public const string MomentLeastShown = "M_{\\mathrm{min}}";
    public const string ShearMost = "V max";
    public const string ShearMostShown = "V_{\\mathrm{max}}";
    public const string ShearLeast = "V min";
    public const string ShearLeastShown = "V_{\\mathrm{min}}";
    public const string Prestress = "P";
    public const string PrestressShown = "P";
    public const string TopFibre = "σc,top";
    public const string TopFibreShown = "\\sigma_{\\mathrm{c,top}}";
    public const string BottomFibre = "σc,bot";
    public const string BottomFibreShown = "\\sigma_{\\mathrm{c,bot}}";
    public const string LowestStrand = "σp";
    public const string LowestStrandShown = "\\sigma_{\\mathrm{p}}";
    public const string CrackWidth = "wk";
    public const string CrackWidthShown = "w_{\\mathrm{k}}";
    public const string Deflection = "δ";
    public const string DeflectionShown = "\\delta";
    public const string Governing = "Governing check";
    public const string Eta = "η (%)";
    public const string EtaShown = "\\eta";

    /// <summary>
    /// With symbol "\\sigma" and unit "MPa" this gives "\\sigma \\; \\mathrm{(MPa)}", a thin space
    /// and an upright unit.
    /// </summary>
    public static string Shown(string symbol, string unit) => symbol + " \\; \\mathrm{(" + unit + ")}";
}
