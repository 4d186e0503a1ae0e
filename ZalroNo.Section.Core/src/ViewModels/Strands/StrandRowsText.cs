using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The strand rows of a pasted table or of a drawing's circles: the rows read cleanly and the rows
/// the reading refused, each numbered.
/// </summary>
/// <param name="Read">Every row read cleanly.</param>
/// <param name="Unread">The rows the reading refused, numbered.</param>
public sealed record StrandRowsText(ImmutableArray<StrandRowRead> Read, ImmutableArray<StrandRowUnread> Unread)
{
    /// <summary>Nothing in it.</summary>
    public bool IsBlank => Read.IsEmpty && Unread.IsEmpty;

    /// <summary>
    /// Whether these rows were read from circles in a drawing rather than typed or pasted.
    /// </summary>
    public bool AreCircles { get; private init; }

    /// <summary>
    /// Rows in a pasted or typed table. The separator is a tab, a semicolon or a comma, whichever the
    /// text holds first in that order; a first line whose first cell is not a number is a header.
    /// </summary>
    /// <param name="text">The table's text.</param>
    public static StrandRowsText Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        // CRLF and lone CR both become LF, so any line ending splits the same way.
        var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Split('\n');
        // The separator is chosen once for the whole text, so one tab anywhere makes every line
        // tab-separated.
        char separator = text.Contains('\t', StringComparison.Ordinal) ? '\t'
                       : text.Contains(';', StringComparison.Ordinal) ? ';'
                       : ',';

        var read = ImmutableArray.CreateBuilder<StrandRowRead>();
        var unread = ImmutableArray.CreateBuilder<StrandRowUnread>();
        Columns? named = null;
        bool seenHeader = false;
        var oneSize = new OneSize();

        for (int i = 0; i < lines.Length; i++)
        {
            // Blank lines still count, so a row's number is its line in the pasted text.
            int number = i + 1;
            string row = StrandConfigurationCopy.RowLabel(number);
            string[] cells = Cells(lines[i], separator);
            if (cells.Length == 0) { continue; }

            if (!seenHeader)
            {
                // This is set before the test, so only the first non-empty line can be a header. A
                // later wordy row is refused as not a number.
                seenHeader = true;
                // A first non-empty line whose first cell is not a number is the header, and its
                // names decide the column order.
                if (Number(cells[0]) is null)
                {
                    named = Columns.Named(cells);
                    continue;
                }
            }

            var columns = named ?? Columns.Positional;

            // Without a header only three columns are read, so a row with more is said rather than
            // dropped.
            if (named is null && (cells.Length > 3))
            {
                unread.Add(new StrandRowUnread(number, row, StrandConfigurationCopy.TooManyColumns(cells.Length)));
                continue;
            }
            // Cells can be fewer than the columns expect, because trailing empties are dropped.
            if (cells.Length <= Math.Max(columns.X, columns.Y)
                || cells[columns.X].Length == 0 || cells[columns.Y].Length == 0)
            {
                unread.Add(new StrandRowUnread(number, row, "Needs a position across and a height, in mm."));
                continue;
            }

            double x_mm;
            if (Number(cells[columns.X]) is { } x) { x_mm = x; }
            else
            {
                unread.Add(new StrandRowUnread(number, row, StrandConfigurationCopy.NotANumber("a position across", cells[columns.X])));
                continue;
            }
            double y_mm;
            if (Number(cells[columns.Y]) is { } y) { y_mm = y; }
            else
            {
                unread.Add(new StrandRowUnread(number, row, StrandConfigurationCopy.NotANumber("a height", cells[columns.Y])));
                continue;
            }

            double? size = null;
            if (columns.Size is { } sizeColumn && sizeColumn < cells.Length && cells[sizeColumn].Length > 0)
            {
                // A leading diameter sign is stripped, so "Ø12.5" reads as 12.5.
                if (Number(cells[sizeColumn].TrimStart('Ø', 'ø', 'Φ', 'φ').Trim()) is not { } d)
                {
                    unread.Add(new StrandRowUnread(number, row, StrandConfigurationCopy.NotANumber("a strand size", cells[sizeColumn])));
                    continue;
                }

                // FirstOrDefault on the tuple yields (0, 0) when no catalogued diameter lies
                // within 0.05 mm, which the check below takes as no match.
                var (strand_mm, _) = StrandSizeCatalog.Strands.FirstOrDefault(s => Math.Abs(s.Diameter_mm - d) < StrandSizeCatalog.EquallyNear_mm);
                if (strand_mm <= 0)
                {
                    // A diameter that is no standard size is refused; one that falls between two
                    // standard sizes is refused with both of them named.
                    unread.Add(new StrandRowUnread(number, row,
                        StrandSizeCatalog.Match(d) is StrandSizeMatch.Between between
                            ? StrandConfigurationCopy.BetweenSizes(d, between.Smaller_mm, between.Larger_mm)
                            : StrandConfigurationCopy.UnknownSize(d)));
                    continue;
                }

                // Only a row that names a size is held to one size. A row with no size cell is
                // read and later takes the shared size.
                if (oneSize.Refusal(row, strand_mm) is { } refusal)
                {
                    unread.Add(new StrandRowUnread(number, row, refusal));
                    continue;
                }

                size = strand_mm;
            }

            read.Add(new StrandRowRead(number, row, x_mm, y_mm, size));
        }

        return new StrandRowsText(read.ToImmutable(), unread.ToImmutable());
    }

    /// <summary>
    /// Rows read straight off a drawing's circles rather than off lines someone typed, numbered in
    /// the order the circles come in.
    /// </summary>
    public static StrandRowsText FromCircles(IEnumerable<StrandCircle> circles)
    {
        ArgumentNullException.ThrowIfNull(circles);

        var read = ImmutableArray.CreateBuilder<StrandRowRead>();
        var unread = ImmutableArray.CreateBuilder<StrandRowUnread>();
        // This is materialised because the circles are walked twice, once for the dominant size
        // and once for the rows.
        var all = circles.ToList();
        var oneSize = new OneSize();

        // The most common size among the circles is the one every other circle is held to.
        var dominant = all.OfType<StrandCircle.Sized>().GroupBy(c => Math.Round(c.Diameter_mm, 1)).OrderByDescending(g => g.Count()).FirstOrDefault()?.First();
        // The result is discarded on purpose: this call only seeds OneSize with the dominant size,
        // so an earlier circle of a rarer size is refused instead of deciding the size.
        if (dominant is not null) { oneSize.Refusal(dominant.Label, dominant.Diameter_mm); }

        // Every circle is counted, including unread ones, so numbers follow the input order.
        int number = 0;
        foreach (var entry in all)
        {
            number++;
            switch (entry)
            {
                case StrandCircle.NotRead unreadCircle:
                    unread.Add(new StrandRowUnread(number, unreadCircle.Label, unreadCircle.Reason));
                    break;

                case StrandCircle.Sized strand:
                    if (oneSize.Refusal(strand.Label, strand.Diameter_mm) is { } refusal)
                    {
                        unread.Add(new StrandRowUnread(number, strand.Label, refusal));
                        break;
                    }

                    read.Add(new StrandRowRead(number, strand.Label, strand.X_mm, strand.Y_mm, strand.Diameter_mm));
                    break;
            }
        }

        return new StrandRowsText(read.ToImmutable(), unread.ToImmutable()) { AreCircles = true };
    }

    /// <summary>
    /// The state these rows describe: the individual-strand model, one strand per row, every strand
    /// with the area of the one size the rows share.
    /// </summary>
    public DiscreteStrands Layout(double tableDiameter_mm, double initialStress_MPa)
    {
        // The first size a row named; otherwise the table's.
        double diameter_mm = Read.Select(r => r.Diameter_mm).FirstOrDefault(d => d is not null) ?? tableDiameter_mm;
        // This fallback area is used when the diameter is not catalogued.
        double area_mm2 = StrandSizeCatalog.AreaOf(diameter_mm) ?? 150.0;
        return new()
        {
            IndividualStrandDiameter_mm = diameter_mm,
            DefaultIndividualStrandArea_mm2 = area_mm2,
            Strands = ImmutableList.Create(Read.Select(r => StrandState.Create(r.X_mm, r.Y_mm, 1) with
            {
                A_p_strand_mm2 = area_mm2,
                InitialStress_MPa = initialStress_MPa,
            }).ToArray()),
        };
    }

    /// <summary>
    /// The model's own text: one strand per line in <c>Strands</c>' order, under a header naming the
    /// columns across, up and strand, with the separator and decimal mark the culture reads back.
    /// </summary>
    /// <returns><see langword="null"/> when the layout is not the individual-strand model with one
    /// strand per entry.</returns>
    public static string? Csv(PrestressLayout layout, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(culture);

        // A row holds exactly one strand, so grouped entries or any other layout cannot be
        // written.
        if (layout is not DiscreteStrands strands || strands.Strands.Any(s => s.StrandCount != 1)) { return null; }

        // A comma-decimal culture gets semicolons, so no decimal comma splits a cell. Parse, which
        // prefers ';' over ',', picks the same separator back.
        bool comma = culture.NumberFormat.NumberDecimalSeparator == ",";
        string separator = comma ? ";" : ",";
        // The invariant format is read-only, so it is cloned before its decimal mark is changed.
        var numbers = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        numbers.NumberDecimalSeparator = comma ? "," : ".";

        var text = new System.Text.StringBuilder();
        // After Name drops "(mm)", these names match AcrossNames, UpNames and SizeNames, so Parse
        // reads this text back with a header.
        text.Append("across (mm)").Append(separator).Append("up (mm)").Append(separator).Append("strand (mm)").Append("\r\n");
        foreach (var strand in strands.Strands)
        {
            // Areas are matched within 0.5 mm². No match leaves the diameter at 0, which the
            // fallback below catches.
            double diameter_mm = StrandSizeCatalog.Strands.FirstOrDefault(s => Math.Abs(s.A_p_mm2 - strand.A_p_strand_mm2) < 0.5).Diameter_mm;

            // A catalogued area is written as its diameter; any other area as the layout's diameter
            // as shown.
            text.Append(strand.X.ToString("0.###", numbers)).Append(separator)
                .Append(strand.Y.ToString("0.###", numbers)).Append(separator)
                .Append((diameter_mm > 0 ? diameter_mm : DisplayDecimals.StrandDiameterAsShown(strands.IndividualStrandDiameter_mm)).ToString("0.0#", numbers))
                .Append("\r\n");
        }
        return text.ToString();
    }

    /// <summary>
    /// The header names accepted for the position across, the height and the strand size, compared
    /// lower-cased and without their unit.
    /// </summary>
    private static readonly string[] AcrossNames = ["x", "across"];
    private static readonly string[] UpNames = ["y", "up"];
    private static readonly string[] SizeNames = ["size", "strand", "strand size", "ø", "d", "dia", "diameter", "storlek", "lina", "linstorlek", "dimension"];

    /// <summary>The column order of one row: which cell is the position across, which holds the height,
    /// and which is the strand's size, if any.</summary>
    private sealed record Columns(int X, int Y, int? Size)
    {
        /// <summary>
        /// What a cell is called: lower-cased, its unit dropped (<c>"Across (mm)"</c> → <c>"across"</c>,
        /// <c>"Strand size (mm)"</c> → <c>"strand size"</c>).
        /// </summary>
        private static string Name(string cell) => cell[..(cell.IndexOfAny(['(', '[']) is int mark && mark >= 0 ? mark : cell.Length)].Trim().ToLowerInvariant();

        /// <summary>
        /// Across and up are found by the names a header gives them (<see cref="AcrossNames"/>,
        /// <see cref="UpNames"/>, or <c>y</c> and <c>z</c> together), with the positional order
        /// (<see cref="Positional"/>) when it gives none such. A strand-size column is accepted
        /// wherever it stands.
        /// </summary>
        public static Columns Named(string[] header)
        {
            var names = header.Select(Name).ToList();
            int x = names.FindIndex(n => AcrossNames.Contains(n));
            int y = names.FindIndex(n => UpNames.Contains(n));
            // This applies only when no across name was found. It replaces the y that UpNames may
            // already have matched as up.
            if (x < 0 && names.Contains("y") && names.Contains("z")) // a header naming y and z takes them as across and up
            {
                x = names.IndexOf("y");
                y = names.IndexOf("z");
            }
            // Falling back here still sets named, so the header line is consumed and later rows
            // with more than three columns are read by position rather than refused.
            if (x < 0 || y < 0) { return Positional; }
            int size = names.FindIndex(n => Array.IndexOf(SizeNames, n) >= 0);
            return new Columns(x, y, size >= 0 ? size : null);
        }

        /// <summary>Across, up, and strand size in the three columns there are.</summary>
        public static Columns Positional { get; } = new(0, 1, 2);
    }

    /// <summary>The cells one line holds: split on its separator, each trimmed and its quotes dropped.
    /// Empty trailing cells are dropped, and a line of empty cells holds none.</summary>
    private static string[] Cells(string line, char separator)
    {
        var cells = line.Split(separator).Select(c => c.Trim().Trim('"').Trim()).ToList();
        // Trailing empty cells are dropped before counting, so "10,20," is two cells and passes
        // the three-column limit.
        while (cells.Count > 0 && cells[^1].Length == 0) { cells.RemoveAt(cells.Count - 1); }
        return cells.All(c => c.Length == 0) ? [] : [.. cells];
    }

    /// <summary>
    /// One cell's number, read through <see cref="TypedNumber.TryParse"/> with its white space
    /// removed, a typographic minus taken as a minus and a trailing "mm" dropped. Infinity is refused.
    /// <c>null</c> when the cell is not a number.
    /// </summary>
    private static double? Number(string cell)
    {
        // All white space is removed, including inner spaces, so "1 250" reads as 1250. A
        // typographic minus becomes '-'.
        var typed = new string([.. cell.Where(c => !char.IsWhiteSpace(c))]).Replace('−', '-');
        // The unit is dropped only after the spaces are gone, so "12.5 mm" reads too.
        if (typed.EndsWith("mm", StringComparison.OrdinalIgnoreCase)) { typed = typed[..^2]; }
        // IsFinite refuses NaN as well as infinity.
        return TypedNumber.TryParse(typed, out double number) && double.IsFinite(number) ? number : null;
    }

    /// <summary>
    /// The one size a table is read in: the first one any row names. A second different size is not
    /// defaulted to, converted, or averaged — it is refused for what it is.
    /// </summary>
    private sealed class OneSize
    {
        private (string Label, double Diameter_mm)? _first;

        /// <summary>
        /// Refusal also records the first diameter it is given and then returns null, so calling it
        /// is what fixes the size. Later diameters more than 0.05 mm away from that one are refused
        /// with the first row's label named.
        /// </summary>
        public string? Refusal(string label, double diameter_mm) => _first is (var first, var firstDiameter) && Math.Abs(firstDiameter - diameter_mm) > StrandSizeCatalog.EquallyNear_mm
            ? StrandConfigurationCopy.OtherSize(diameter_mm, first, firstDiameter)
            : (_first ??= (label, diameter_mm)) is var _ ? null : null;
    }
}
