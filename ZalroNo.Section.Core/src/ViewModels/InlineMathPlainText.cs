using System.Collections.Generic;
using System.Text;

using System.Text.RegularExpressions;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// Reduces inline LaTeX to Unicode text for surfaces that cannot show it.
/// </summary>
/// <remarks>
/// Every command listed in <see cref="Symbols" /> becomes its Unicode symbol. The structure a
/// plain-text surface cannot draw is flattened by <see cref="FlattenLatex" />.
/// </remarks>
public static partial class InlineMathPlainText
{
    /// <summary>
    /// The Unicode for each command in <c>\name</c> form.
    /// </summary>
    /// <remarks>
    /// A command closes on its last letter, so <c>\varepsilon</c> matches the long form alone
    /// and can never print as <c>\varepsilon</c> because a shorter key stopped at it first.
    /// </remarks>
    static readonly IReadOnlyDictionary<string, string> Symbols =
        new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            ["alpha"]   = "α",  ["beta"]      = "β",  ["gamma"]    = "γ",  ["delta"]    = "δ",
            ["Delta"]   = "Δ",  ["varepsilon"] = "ε", ["epsilon"]  = "ε", ["zeta"]      = "ζ",
            ["eta"]     = "η",  ["theta"]     = "θ",  ["kappa"]    = "κ",  ["lambda"]   = "λ",
            ["mu"]      = "μ",  ["nu"]        = "ν",  ["xi"]       = "ξ",  ["rho"]      = "ρ",
            ["sigma"]   = "σ",  ["tau"]       = "τ",  ["phi"]      = "φ",  ["varphi"]   = "φ",
            ["chi"]     = "χ",  ["psi"]       = "ψ",  ["omega"]    = "ω",

            ["cdot"]    = "·",  ["times"]     = "×",  ["le"]       = "≤",  ["leq"]      = "≤",
            ["ge"]      = "≥",  ["geq"]       = "≥",  ["pm"]       = "±",  ["infty"]    = "∞",
            ["approx"]  = "≈",  ["neq"]       = "≠",  ["ne"]       = "≠",  ["sqrt"]     = "√",
            ["sum"]     = "Σ",  ["permille"]  = "‰",
        };

    /// <summary>
    /// Plain text for a passage carrying inline <c>$...$</c> math, each span reduced by
    /// <see cref="FlattenLatex" />.
    /// </summary>
    public static string Flatten(string markup)
    {
        System.ArgumentNullException.ThrowIfNull(markup);
        // Only group 1 reaches FlattenLatex, so the fences never appear in the result. An empty
        // "$$" has no content to match and is left as it stands.
        return MathSpan().Replace(markup, match => FlattenLatex(match.Groups[1].Value));
    }

    /// <summary>
    /// Plain text for the LaTeX inside an inline math span: spacing commands become spaces,
    /// known commands their symbol, and other commands, braces and backslashes are dropped.
    /// </summary>
    /// <remarks>
    /// The span's own <c>$</c> fences have been removed by the caller.
    /// </remarks>
    public static string FlattenLatex(string latex)
    {
        System.ArgumentNullException.ThrowIfNull(latex);

        // Spacing must run first. Its commands are not letters, so Command would leave them, and
        // the backslash pass would then strip only the backslash, printing "\," as a comma. For
        // example, "a\,\cdot\,b" becomes "a \cdot b" and then "a · b".
        string withCommands = Command().Replace(
            Spacing().Replace(latex, " "),
            match => Symbols.TryGetValue(match.Groups[1].Value, out string? symbol) ? symbol : "");

        // The result is never longer than its input.
        var structural = new StringBuilder(withCommands.Length);
        foreach (char character in withCommands)
        {
            // Dropping braces flattens grouping, so "\sqrt{x}" reads "√x". Other characters, such
            // as "^" and "_", remain.
            if (character is not ('\\' or '{' or '}'))
            {
                structural.Append(character);
            }
        }

        // Spacing replacement and dropped commands can leave runs of spaces or spaces at the
        // edges. These collapse to one space and are trimmed.
        return Whitespace().Replace(structural.ToString(), " ").Trim();
    }

    /// <summary>LaTeX spacing commands, which a dialog renders as nothing.</summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\\[;,:! ]")]
    private static partial Regex Spacing();

    /// <summary>A run of whitespace, after structure is removed and escapes resolved.</summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    /// <summary>
    /// Inline math: a <c>$...$</c> span that <c>\$</c> escapes from opening one.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"(?<!\\)\$([^$]+)\$")]
    private static partial Regex MathSpan();

    /// <summary>
    /// A LaTeX command: a backslash and the letters that follow, which is exactly one atom.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\\([A-Za-z]+)")]
    private static partial Regex Command();
}
