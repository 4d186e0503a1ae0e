// Stand-in for XamlMath's formula types. There is no TeX typesetter here: the parser checks the
// braces and turns the markup into plain text (Greek letters and common operators as their
// characters, styling commands and sub/superscript marks dropped), and a formula renders that
// text in the environment's font.
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using XamlMath.Exceptions;

namespace XamlMath;

public enum TexStyle
{
    Display,
    Text,
    Script,
    ScriptScript
}

public sealed record TexEnvironment(TexStyle Style, double Scale, string SystemTextFontName, Brush? Foreground, Brush? Background);

public sealed class TexFormula
{
    internal TexFormula(string source, string text)
    {
        Source = source;
        Text = text;
    }

    public string Source { get; }

    internal string Text { get; }

    internal FormattedText Format(TexEnvironment environment, double scale, double pixelsPerDip) =>
        new(Text,
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(environment.SystemTextFontName),
            scale,
            environment.Foreground ?? Brushes.Black,
            pixelsPerDip);
}

public class TexFormulaParser
{
    private static readonly Dictionary<string, string> Symbols = new()
    {
        ["alpha"] = "α", ["beta"] = "β", ["gamma"] = "γ", ["delta"] = "δ", ["epsilon"] = "ε",
        ["varepsilon"] = "ε", ["zeta"] = "ζ", ["eta"] = "η", ["theta"] = "θ", ["vartheta"] = "ϑ",
        ["kappa"] = "κ", ["lambda"] = "λ", ["mu"] = "μ", ["nu"] = "ν", ["xi"] = "ξ", ["pi"] = "π",
        ["rho"] = "ρ", ["sigma"] = "σ", ["tau"] = "τ", ["phi"] = "φ", ["varphi"] = "φ", ["chi"] = "χ",
        ["psi"] = "ψ", ["omega"] = "ω", ["Gamma"] = "Γ", ["Delta"] = "Δ", ["Theta"] = "Θ",
        ["Lambda"] = "Λ", ["Sigma"] = "Σ", ["Phi"] = "Φ", ["Psi"] = "Ψ", ["Omega"] = "Ω",
        ["cdot"] = "·", ["times"] = "×", ["div"] = "÷", ["pm"] = "±", ["mp"] = "∓", ["leq"] = "≤",
        ["geq"] = "≥", ["neq"] = "≠", ["approx"] = "≈", ["infty"] = "∞", ["sum"] = "∑", ["prod"] = "∏",
        ["int"] = "∫", ["sqrt"] = "√", ["partial"] = "∂", ["ldots"] = "…", ["quad"] = " ", ["qquad"] = "  ",
    };

    private static readonly HashSet<string> StylingCommands =
    [
        "mathrm", "text", "textbf", "textit", "mathbf", "mathit", "mathsf", "mathcal", "boldsymbol",
        "operatorname", "displaystyle", "textstyle", "left", "right", "big", "Big", "bigg", "Bigg",
        "frac", "dfrac", "tfrac"
    ];

    public TexFormula Parse(string value)
    {
        var text = new StringBuilder();
        int depth = 0;
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            switch (c)
            {
                case '{':
                    depth++;
                    break;
                case '}':
                    if (--depth < 0)
                        throw new TexParseException($"Unmatched '}}' at position {i} in \"{value}\".");
                    break;
                case '_' or '^':
                    break;
                case '\\':
                    int start = ++i;
                    while (i < value.Length && char.IsLetter(value[i]))
                        i++;
                    if (i == start)
                    {
                        if (i == value.Length)
                            throw new TexParseException($"\"{value}\" ends with a lone '\\'.");
                        // One-character commands: spacing and line breaks become a space, escaped
                        // characters stand for themselves.
                        text.Append(value[i] is ',' or ';' or ':' or '!' or ' ' or '\\' ? ' ' : value[i]);
                    }
                    else
                    {
                        string name = value[start..i--];
                        if (Symbols.TryGetValue(name, out string? symbol))
                            text.Append(symbol);
                        else if (!StylingCommands.Contains(name))
                            text.Append(name);
                    }
                    break;
                default:
                    text.Append(c);
                    break;
            }
        }

        if (depth != 0)
            throw new TexParseException($"Unmatched '{{' in \"{value}\".");
        return new TexFormula(value, text.ToString());
    }
}
