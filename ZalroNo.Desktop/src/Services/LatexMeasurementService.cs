/*
 * Gives pixel widths for LaTeX strings by parsing them with WpfMath and rendering them into a
 * throwaway DrawingVisual. When rendering throws, a character-count heuristic stands in.
 * EstimateWidth memoises either result per (latex, scale) on the shared Instance, so repeated
 * measurements of the same string are cheap. MeasureWidth itself is uncached and renders on every
 * call.
 */
using System.Collections.Concurrent;
using System.Windows.Media;
using XamlMath;
using WpfMath.Parsers;
using WpfMath.Rendering;

namespace ZalroNo.Desktop.Services;

public sealed class LatexMeasurementService
{
    public static LatexMeasurementService Instance { get; } = new();
    private readonly TexFormulaParser _parser = WpfTeXFormulaParser.Instance;
    /// <summary>
    /// Entries are never removed. If two threads make the first call for the same key at once,
    /// GetOrAdd may run the factory more than once, and only one result is kept.
    /// </summary>
    private readonly ConcurrentDictionary<(string Latex, double Scale), double> _widths = new();

    /// <summary>
    /// These commands add no width of their own in the heuristic, but their braced arguments still
    /// count character by character, so "\frac{a}{b}" scores 2 units.
    /// </summary>
    private static readonly HashSet<string> ZeroWidthCommands =
    [
        "mathrm", "text", "textbf", "textit", "mathbf", "mathit", "mathbb", "mathcal",
        "mathfrak", "boldsymbol", "operatorname", "left", "right", "big", "Big", "bigg",
        "Bigg", "biggl", "biggr", "frac", "dfrac", "tfrac", "sqrt", "color"
    ];

    /// <summary>
    /// Widths are in heuristic units, where one ordinary character is 1. A command listed neither
    /// here nor in ZeroWidthCommands counts 2.
    /// </summary>
    private static readonly Dictionary<string, double> KnownCommandWidths = new()
    {
        ["cdot"] = 0.5, ["times"] = 1, ["div"] = 1, ["pm"] = 1, ["mp"] = 1,
        ["leq"] = 1, ["geq"] = 1, ["neq"] = 1, ["approx"] = 1.5, ["infty"] = 1.5,
        ["alpha"] = 1, ["beta"] = 1, ["gamma"] = 1, ["delta"] = 1, ["epsilon"] = 1,
        ["varepsilon"] = 1, ["varphi"] = 1, ["vartheta"] = 1, ["sigma"] = 1,
        ["lambda"] = 1, ["eta"] = 1, ["phi"] = 1, ["psi"] = 1, ["chi"] = 1,
        ["rho"] = 1, ["tau"] = 1, ["nu"] = 1, ["kappa"] = 1, ["xi"] = 1,
        ["zeta"] = 1, ["mu"] = 1, ["pi"] = 1, ["theta"] = 1, ["omega"] = 1,
        ["ln"] = 2, ["log"] = 2.5, ["exp"] = 2.5, ["sin"] = 2.5, ["cos"] = 2.5,
        ["tan"] = 2.5, ["cot"] = 2.5, ["sec"] = 2.5, ["csc"] = 2.5, ["max"] = 2.5,
        ["min"] = 2.5, ["int"] = 1, ["sum"] = 1.5, ["prod"] = 1.5, ["quad"] = 0,
        ["qquad"] = 0, ["permille"] = 1.2, ["checkmark"] = 1,
    };

    public double MeasureWidth(string latex, double scale = 14.0)
    {
        if (string.IsNullOrWhiteSpace(latex))
            return 0;
        try
        {
            TexFormula formula = _parser.Parse(latex);
            // Each render gets a fresh shallow copy of a per-thread cached environment, so the
            // font setup is not rebuilt on every call.
            var env = TexEnvironments.FreshCopyWithCachedFonts(scale);
            using var dc = new DrawingVisual().RenderOpen();
            var size = formula.RenderTo(dc, env, scale, 0, 0);
            return size.Width;
        }
        catch
        {
            // Any parse or render failure is reported as -1, a value no real width takes, and
            // EstimateWidth uses it to switch to the heuristic.
            return -1;
        }
    }

    public double EstimateWidth(string latex, double scale = 14.0)
    {
        if (string.IsNullOrWhiteSpace(latex))
            return 0;

        return _widths.GetOrAdd((latex, scale), key =>
        {
            var measured = MeasureWidth(key.Latex, key.Scale);
            // A successful 0 is kept as measured; only -1 falls back. The fallback result is
            // cached too, so a string that fails once is not rendered again at that scale.
            return measured >= 0 ? measured : EstimateWidthFromCharacters(key.Latex, key.Scale);
        });
    }

    private static double EstimateWidthFromCharacters(string latex, double scale)
    {
        if (string.IsNullOrWhiteSpace(latex))
            return 0;

        double width = 0;
        int i = 0;

        while (i < latex.Length)
        {
            if (latex[i] == '\\')
            {
                i++;
                // A trailing lone backslash ends the scan without adding width.
                if (i >= latex.Length) break;

                if (char.IsLetter(latex[i]))
                {
                    int cmdStart = i;
                    while (i < latex.Length && char.IsLetter(latex[i])) i++;
                    var command = latex[cmdStart..i];

                    if (!ZeroWidthCommands.Contains(command))
                    {
                        if (KnownCommandWidths.TryGetValue(command, out var knownWidth))
                            width += knownWidth;
                        else
                            width += 2;
                    }
                }
                else
                {
                    var ch = latex[i];
                    i++;
                    // A backslash before a non-letter is a spacing command or an escaped symbol.
                    // "\," "\;" and "\:" get fractional widths, "\!" gets none, and anything else
                    // counts as one character.
                    width += ch switch
                    {
                        ',' => 0.3,
                        ';' => 0.5,
                        ':' => 0.4,
                        '!' => 0,
                        ' ' => 1,
                        _ => 1
                    };
                }
            }
            else if (latex[i] == '{' || latex[i] == '}')
            {
                i++;
            }
            else if (latex[i] == '_' || latex[i] == '^')
            {
                // A script marker adds half a unit, and the script's own characters then count as
                // ordinary characters.
                i++;
                width += 0.5;
            }
            else if (latex[i] == ' ')
            {
                i++;
            }
            else
            {
                width += 1;
                i++;
            }
        }

        // Units become pixels at 8 per unit for scale 14, scaled linearly, plus 10%. For example,
        // "x^2" is 2.5 units, which gives 2.5 × 8 × 1.1 = 22 at scale 14.
        return width * 8.0 * (scale / 14.0) * 1.1;
    }
}
