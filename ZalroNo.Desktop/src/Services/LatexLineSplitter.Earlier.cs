using System;
using System.Collections.Generic;

namespace ZalroNo.Desktop.Services;

/// <summary>
/// Splits long LaTeX equations into multiple lines at "=" signs, matching LaTeX alignment format.
/// </summary>
public sealed class LatexLineSplitter
{
    /// <summary>
    /// The text is drawn in a colour with zero alpha, so it takes up space without being seen; it
    /// is used to indent continuation lines under the symbol.
    /// </summary>
    private const string TransparentColor = @"[RGBA]{0,0,0,0}"; // Invisible alignment spacer

    private readonly LatexMeasurementService _measurementService;
    private readonly double _scale;

    public LatexLineSplitter(double scale = 14.0)
    {
        _measurementService = LatexMeasurementService.Instance;
        _scale = scale;
    }

    /// <summary>
    /// Splits a LaTeX equation into multiple lines at "=" signs if it exceeds the specified width.
    /// </summary>
    /// <param name="latex">The LaTeX equation to split.</param>
    /// <param name="maxWidth">The maximum width in pixels for each line.</param>
    /// <returns>A list of LaTeX strings, one per line with color spacers for alignment.</returns>
    public IReadOnlyList<string> SplitToFitWidth(string latex, double maxWidth)
    {
        if (string.IsNullOrWhiteSpace(latex))
            return [latex];

        // Measure total width
        double totalWidth = _measurementService.EstimateWidth(latex, _scale);

        // Check if it fits or we can't measure
        if (totalWidth <= 0 || totalWidth <= maxWidth)
            return [latex];

        // Find all "=" positions
        var equalPositions = FindEqualPositions(latex);

        // If only one "=", no point in splitting
        if (equalPositions.Count < 2)
            return [latex];

        // Extract the symbol (part before first " = ")
        string symbol = ExtractSymbol(latex);

        var results = new List<string>();
        string remaining = latex;

        // The first line ends after the second "=", later lines after their first "="
        int splitIndex = 1;

        while (true)
        {
            List<int> positions = FindEqualPositions(remaining);

            // No more '=' to split at: the rest becomes the last line
            if (positions.Count <= splitIndex)
            {
                results.Add(results.Count == 0 ? remaining : FormatContinuation(symbol, remaining.TrimStart()));
                break;
            }

            // Split at position (after " = " which is 3 chars)
            int splitPos = positions[splitIndex] + 3;
            string firstPart = remaining[..splitPos].TrimEnd();
            results.Add(results.Count == 0 ? firstPart : FormatContinuation(symbol, firstPart.TrimStart()));

            // Setup for next iteration
            remaining = remaining[splitPos..].TrimStart();
            string contLatex = FormatContinuation(symbol, remaining);

            // If the continuation fits, add it and stop
            if (_measurementService.EstimateWidth(contLatex, _scale) <= maxWidth)
            {
                results.Add(contLatex);
                break;
            }

            // Later passes split at the first "=", because the remaining text no longer starts
            // with the symbol.
            splitIndex = 0;
        }

        return results;
    }

    private static List<int> FindEqualPositions(string latex)
    {
        List<int> positions = [];
        int searchStart = 0;
        int pos;

        while ((pos = latex.IndexOf(" = ", searchStart, StringComparison.Ordinal)) >= 0)
        {
            positions.Add(pos);
            // Moving the search start by one, not by three, means matches that overlap are still
            // found.
            searchStart = pos + 1;
        }

        return positions;
    }

    private static string ExtractSymbol(string latex)
    {
        int firstEqualPos = latex.IndexOf(" = ", StringComparison.Ordinal);
        // If the first " = " is at index 0 or missing, the symbol is empty, and continuation lines
        // then start with a plain "=".
        return firstEqualPos > 0 ? latex[..firstEqualPos] : "";
    }

    private static string FormatContinuation(string symbol, string content)
    {
        if (string.IsNullOrEmpty(symbol))
            return $"= {content}";

        return $@"\color{TransparentColor}{{ {symbol} }} = {content}";
    }
}
