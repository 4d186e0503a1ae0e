/*
 * Breaks a long LaTeX equation chain into several lines at its " = " separators so each line fits
 * a given width. Widths come from the shared LatexMeasurementService. Every line after the first
 * repeats the left-hand side in a fully transparent colour before its own " = ", so continuation
 * content lines up under the first line's right-hand side.
 */
namespace ZalroNo.Desktop.Services;

public sealed class LatexLineSplitter
{
    private const string TransparentColor = "[RGBA]{0,0,0,0}";
    private readonly LatexMeasurementService _measurementService;
    private readonly double _scale;

    public LatexLineSplitter(double scale = 14.0)
    {
        _measurementService = LatexMeasurementService.Instance;
        _scale = scale;
    }

    public IReadOnlyList<string> SplitToFitWidth(string latex, double maxWidth)
    {
        if (string.IsNullOrWhiteSpace(latex))
            return [latex];

        var width = _measurementService.EstimateWidth(latex, _scale);
        // A non-positive estimate is treated like a fit, and the input is returned whole.
        if (width <= 0 || width <= maxWidth)
            return [latex];

        var equalPositions = FindEqualPositions(latex);
        // Fewer than two separators leaves nothing to split, because the first cut is taken at the
        // second " = ". For example, "x = a + b = c" has separators at [1, 9], so it becomes "x =
        // a + b =" followed by a continuation holding "c".
        if (equalPositions.Count < 2)
            return [latex];

        var symbol = ExtractSymbol(latex);
        var lines = new List<string>();
        var remaining = latex;

        const int firstSplitAt = 1;
        int nextSplitIndex = firstSplitAt;

        while (true)
        {
            var positions = FindEqualPositions(remaining);

            if (positions.Count <= nextSplitIndex)
            {
                var lastLine = lines.Count == 0 ? remaining : FormatContinuation(symbol, remaining.TrimStart());
                lines.Add(lastLine);
                break;
            }

            var splitPos = positions[nextSplitIndex];
            // Adding 3 keeps the whole separator on the line being cut, and the trailing space is
            // then trimmed.
            var splitEnd = splitPos + 3;
            var firstPart = remaining[..splitEnd].TrimEnd();

            var firstLine = lines.Count == 0 ? firstPart : FormatContinuation(symbol, firstPart.TrimStart());
            lines.Add(firstLine);

            remaining = remaining[splitEnd..].TrimStart();

            // The rest is measured with its transparent prefix, because that prefix still takes
            // room. Later rounds cut at the first separator of what remains. Each round consumes
            // at least one separator, so the loop ends.
            var rest = FormatContinuation(symbol, remaining);
            var restWidth = _measurementService.EstimateWidth(rest, _scale);

            if (restWidth <= maxWidth)
            {
                lines.Add(rest);
                break;
            }

            nextSplitIndex = 0;
        }

        return lines;
    }

    private static List<int> FindEqualPositions(string latex)
    {
        var positions = new List<int>();
        var searchStart = 0;
        while (true)
        {
            var idx = latex.IndexOf(" = ", searchStart, StringComparison.Ordinal);
            if (idx < 0) break;
            positions.Add(idx);
            searchStart = idx + 1;
        }
        return positions;
    }

    private static string ExtractSymbol(string latex)
    {
        var eqIdx = latex.IndexOf(" = ", StringComparison.Ordinal);
        // An index of 0 or a missing separator gives an empty symbol, and continuations then start
        // with a bare "= ".
        if (eqIdx <= 0) return "";
        return latex[..eqIdx];
    }

    private static string FormatContinuation(string symbol, string content)
    {
        if (string.IsNullOrEmpty(symbol))
            return "= " + content;
        return $@"\color{TransparentColor}{{ {symbol} }} = {content}";
    }
}
