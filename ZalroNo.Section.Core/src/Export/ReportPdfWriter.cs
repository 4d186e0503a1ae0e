using SkiaSharp;

namespace ZalroNo.Section.Core.Export;

/// <summary>One part of the report: its heading, its lines and, where it draws one, a plot.</summary>
/// <param name="Plot">Polylines drawn in one box scaled to their extent, or null for none.</param>
/// <param name="PlotAxes">The plot's x and y captions.</param>
internal sealed record ReportSection(
    string Heading,
    IReadOnlyList<string> Lines,
    IReadOnlyList<IReadOnlyList<(double X, double Y)>>? Plot = null,
    string PlotAxes = "");

/// <summary>Writes the report as a plain A4 PDF: the title, then each section's heading, lines and plot.</summary>
internal sealed class ReportPdfWriter
{
    private const float PageWidth = 595;
    private const float PageHeight = 842;
    private const float Margin = 50;
    private const float LineHeight = 14;
    private const float PlotHeight = 240;

    public void Write(Stream destination, string title, IReadOnlyList<ReportSection> sections)
    {
        using var document = SKDocument.CreatePdf(destination);
        using var text = new SKFont(SKTypeface.Default, 10);
        using var heading = new SKFont(SKTypeface.FromFamilyName(null, SKFontStyle.Bold), 13);
        using var ink = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        using var line = new SKPaint { Color = SKColors.Black, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
        var canvas = document.BeginPage(PageWidth, PageHeight);
        var y = Margin;

        // Starts a new page when the next block does not fit under y.
        void Room(float height)
        {
            if (y + height <= PageHeight - Margin) return;
            document.EndPage();
            canvas = document.BeginPage(PageWidth, PageHeight);
            y = Margin;
        }

        // Lines too wide for the page are broken at the last space before the font says they stop fitting
        // (a word wider than the line is cut where it stops fitting).
        void Print(string value, SKFont font, float height)
        {
            do
            {
                var count = Math.Max(1, font.BreakText(value, PageWidth - 2 * Margin));
                if (count < value.Length && value.LastIndexOf(' ', count) is > 0 and var space) count = space + 1;
                Room(height);
                y += height;
                canvas.DrawText(value[..count], Margin, y, font, ink);
                value = value[count..];
            }
            while (value.Length > 0);
        }

        using (var large = new SKFont(heading.Typeface, 18))
            Print(title, large, 24);
        foreach (var section in sections)
        {
            y += LineHeight;
            Print(section.Heading, heading, 18);
            foreach (var entry in section.Lines)
                Print(entry, text, LineHeight);
            if (section.Plot is { Count: > 0 } plot)
            {
                Room(PlotHeight + 2 * LineHeight);
                var extent = DrawPlot(canvas, plot, new SKRect(Margin, y + 8, PageWidth - Margin, y + 8 + PlotHeight), line);
                y += PlotHeight + 8;
                Print($"{section.PlotAxes}; {extent}", text, LineHeight);
            }
        }

        document.EndPage();
        document.Close();
    }

    /// <summary>Draws the polylines in <paramref name="box"/>, x to the right and y upwards, with the axes through zero;
    /// returns the extent drawn.</summary>
    private static string DrawPlot(SKCanvas canvas, IReadOnlyList<IReadOnlyList<(double X, double Y)>> plot, SKRect box, SKPaint line)
    {
        var points = plot.SelectMany(p => p).Append((0, 0)).ToList();
        double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
        double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
        // A flat extent still gets a box of its own.
        var spanX = maxX > minX ? maxX - minX : 1;
        var spanY = maxY > minY ? maxY - minY : 1;
        SKPoint At((double X, double Y) p) => new(
            box.Left + (float)((p.X - minX) / spanX * box.Width),
            box.Bottom - (float)((p.Y - minY) / spanY * box.Height));

        canvas.DrawRect(box, line);
        canvas.DrawLine(At((minX, 0)), At((maxX, 0)), line);
        canvas.DrawLine(At((0, minY)), At((0, maxY)), line);
        foreach (var polyline in plot.Where(p => p.Count > 1))
        {
            using var path = new SKPath();
            path.MoveTo(At(polyline[0]));
            foreach (var point in polyline.Skip(1))
                path.LineTo(At(point));
            canvas.DrawPath(path, line);
        }

        return FormattableString.Invariant($"x from {minX:0.####} to {maxX:0.####}, y from {minY:0.####} to {maxY:0.####}");
    }
}
