using WpfMath;
using WpfMath.Parsers;
using WpfMath.Rendering;
using XamlMath;

namespace ZalroNo.Desktop.Services;

/// <summary>
/// LaTeX width measurement using WpfMath's renderer, with a rough estimation alternative.
/// </summary>
public sealed class LatexMeasurementService
{
    /// <summary>
    /// One shared instance; the parser is reused for every call.
    /// </summary>
    public static LatexMeasurementService Instance { get; } = new();
    private readonly TexFormulaParser _parser = WpfTeXFormulaParser.Instance;

    /// <summary>
    /// Measures width with WpfMath; returns -1 if rendering fails so the caller can fall back
    /// to rough estimation.
    /// </summary>
    public double MeasureWidth(string latex, double scale = 14)
    {
        // Empty or whitespace input measures as zero width, not -1, so callers never fall back for
        // it.
        if (string.IsNullOrWhiteSpace(latex)) return 0;

        try
        {
            var formula = _parser.Parse(latex);
            var environment = WpfTeXEnvironment.Create(
                TexStyle.Display,
                scale,
                "Arial",
                null, null);

            // Renders at 96 DPI, so the bitmap width is in device-independent pixels and
            // comparable with layout sizes.
            var image = formula.RenderToBitmap(environment, 20, 0, 0, 96);
            return image.Width;
        }
        catch
        {
            // Any parse or render failure collapses to -1; callers must treat negative results as
            // "use EstimateWidth".
            return -1; // Return -1 to signal fallback needed
        }
    }

    /// <summary>
    /// Rough LaTeX width estimation (average character ~8px at scale 14).
    /// Counts visible characters, ignoring LaTeX markup.
    /// </summary>
    public double EstimateWidth(string latex, double scale = 14)
    {
        // Mirrors MeasureWidth: blank input is zero width.
        if (string.IsNullOrWhiteSpace(latex)) return 0;

        // Count visible characters (roughly)
        // Known LaTeX commands use their listed width, unknown ones ~2 chars
        // Braces add nothing, subscript/superscript markers ~0.5 chars each
        double width = 0;
        int i = 0;
        while (i < latex.Length)
        {
            char c = latex[i];
            if (c == '\\')
            {
                // Skip the backslash
                i++;
                // A trailing lone backslash ends the scan and adds nothing.
                if (i >= latex.Length) break;
                if (char.IsLetter(latex[i]))
                {
                    // Multi-char command name (e.g., \alpha, \frac) — consume until non-letter
                    int start = i;
                    while (i < latex.Length && char.IsLetter(latex[i])) i++;
                    string cmd = latex[start..i];
                    // Wrapper commands add no width themselves; their braced arguments are still
                    // counted character by character.
                    if (!ZeroWidthCommands.Contains(cmd))
                    {
                        if (KnownCommandWidths.TryGetValue(cmd, out double cmdWidth))
                            width += cmdWidth;
                        else
                            width += 2; // Unknown commands: average ~2 chars
                    }
                }
                else
                {
                    // Single-char LaTeX symbol (e.g., \,  \!  \[  \{  \:  \;)
                    char sym = latex[i];
                    i++;
                    // Thin and medium spacing commands count as fractions of a character; any
                    // other escaped symbol counts as one.
                    width += sym switch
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
            else if (c == '{' || c == '}')
            {
                i++; // Braces don't add visible width
            }
            else if (c == '_' || c == '^')
            {
                i++;
                width += 0.5; // Allowance for the smaller sub/superscript content
            }
            else if (c == ' ')
            {
                // Plain spaces add no width because LaTeX math mode ignores them.
                i++; // Space in LaTeX
            }
            else
            {
                width += 1; // Regular character
                i++;
            }
        }

        // Worked example: "x_{1}" scores 1 + 0.5 + 1 = 2.5, so at scale 14 it returns 2.5 * 8 * 1
        // * 1.1 = 22px; at scale 28 it returns 44px.
        return width * 8 * (scale / 14) * 1.1; // 10% safety margin
    }

    /// <summary>
    /// Ordinal comparison keeps "big" and "Big" as distinct entries.
    /// </summary>
    private static readonly HashSet<string> ZeroWidthCommands = new(StringComparer.Ordinal)
        { "mathrm", "text", "textbf", "textit", "mathbf", "mathit", "mathbb", "mathcal", "mathfrak", "boldsymbol", "operatorname", "left", "right", "big", "Big", "bigg", "Bigg", "biggl", "biggr", "frac", "dfrac", "tfrac", "sqrt", "color" };

    private static readonly Dictionary<string, double> KnownCommandWidths = new(StringComparer.Ordinal)
    {
        ["cdot"] = 0.5, ["times"] = 1, ["div"] = 1, ["pm"] = 1, ["mp"] = 1,
        ["leq"] = 1, ["geq"] = 1, ["neq"] = 1, ["approx"] = 1.5, ["infty"] = 1.5,
        ["alpha"] = 1, ["beta"] = 1, ["gamma"] = 1, ["delta"] = 1, ["epsilon"] = 1,
        ["varepsilon"] = 1, ["varphi"] = 1, ["vartheta"] = 1, ["sigma"] = 1, ["lambda"] = 1,
        ["eta"] = 1, ["phi"] = 1, ["psi"] = 1, ["chi"] = 1, ["rho"] = 1,
        ["tau"] = 1, ["nu"] = 1, ["kappa"] = 1, ["xi"] = 1, ["zeta"] = 1,
        ["mu"] = 1, ["pi"] = 1, ["theta"] = 1, ["omega"] = 1,
        ["ln"] = 2, ["log"] = 2.5, ["exp"] = 2.5, ["sin"] = 2.5, ["cos"] = 2.5,
        ["tan"] = 2.5, ["cot"] = 2.5, ["sec"] = 2.5, ["csc"] = 2.5, ["max"] = 2.5, ["min"] = 2.5,
        ["int"] = 1, ["sum"] = 1.5, ["prod"] = 1.5, ["quad"] = 2, ["qquad"] = 4,
        ["permille"] = 1.2, ["checkmark"] = 1.0
    };
}
