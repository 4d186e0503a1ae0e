/*
 * Turns text with dollar-delimited inline math into an ordered list of InlineSegment runs. Parse
 * gathers plain characters into one buffer and flushes it at each opening dollar. ClosingDollar
 * then finds where the span ends, and a fresh MathReader appends that span's segments to the same
 * shared list. MathReader moves a cursor over its current source and swaps in script and command
 * groups through ReadNested, restoring the outer cursor afterward. Adjacent characters with the
 * same style and slant merge into one segment.
 */
using System.Text;
using ZalroNo.Desktop.Markdown;

namespace ZalroNo.Desktop.Markup;

/// <summary>
/// Splits a text with <c>$…$</c> inline math into segments. Outside the dollars the text is taken as it is;
/// inside, <c>_x</c>/<c>_{…}</c> and <c>^x</c>/<c>^{…}</c> give sub- and superscripts, <c>\mathrm{…}</c> and
/// <c>\text{…}</c> upright text, Greek letters and a few operators their symbols, and other commands
/// (<c>\cot</c>, <c>\min</c>) their name, upright. <c>\$</c> is a literal dollar; an unclosed <c>$</c> runs to the end.
/// </summary>
public static class InlineMathParser
{
    /// <summary>
    /// Keys are command names without the backslash, matched case-sensitively, so "Gamma" and
    /// "gamma" differ. The one-character keys serve escapes such as "\," whose name ReadAtom reads
    /// as a single non-letter.
    /// </summary>
    private static readonly Dictionary<string, string> Symbols = new()
    {
        ["alpha"] = "α", ["beta"] = "β", ["gamma"] = "γ", ["delta"] = "δ", ["epsilon"] = "ϵ", ["varepsilon"] = "ε",
        ["zeta"] = "ζ", ["eta"] = "η", ["theta"] = "θ", ["vartheta"] = "ϑ", ["iota"] = "ι", ["kappa"] = "κ",
        ["lambda"] = "λ", ["mu"] = "μ", ["nu"] = "ν", ["xi"] = "ξ", ["pi"] = "π", ["rho"] = "ρ", ["sigma"] = "σ",
        ["tau"] = "τ", ["upsilon"] = "υ", ["phi"] = "ϕ", ["varphi"] = "φ", ["chi"] = "χ", ["psi"] = "ψ", ["omega"] = "ω",
        ["Gamma"] = "Γ", ["Delta"] = "Δ", ["Theta"] = "Θ", ["Lambda"] = "Λ", ["Xi"] = "Ξ", ["Pi"] = "Π",
        ["Sigma"] = "Σ", ["Phi"] = "Φ", ["Psi"] = "Ψ", ["Omega"] = "Ω",
        ["cdot"] = "·", ["times"] = "×", ["le"] = "≤", ["leq"] = "≤", ["ge"] = "≥", ["geq"] = "≥", ["ne"] = "≠",
        ["neq"] = "≠", ["approx"] = "≈", ["pm"] = "±", ["infty"] = "∞", ["to"] = "→", ["rightarrow"] = "→",
        ["sqrt"] = "√", ["circ"] = "°", ["prime"] = "′", ["partial"] = "∂", ["sum"] = "∑",
        [","] = "\u2009", [";"] = " ", [":"] = " ", [" "] = " ", ["%"] = "%", ["$"] = "$", ["{"] = "{", ["}"] = "}", ["_"] = "_",
    };

    public static IReadOnlyList<InlineSegment> Parse(string? text)
    {
        var segments = new List<InlineSegment>();
        // Null or empty input gives an empty list, not null.
        if (string.IsNullOrEmpty(text)) return segments;

        var plain = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            // Outside math only a backslash before a dollar is an escape, and any other backslash
            // stays as text. For example, "a\$b" gives one plain segment "a$b".
            if (c == '\\' && i + 1 < text.Length && text[i + 1] == '$')
            {
                plain.Append('$');
                i += 2;
                continue;
            }
            if (c != '$')
            {
                plain.Append(c);
                i++;
                continue;
            }

            Flush(segments, plain, LatexInlineStyle.Normal, math: false);
            // Without a closing dollar, end is text.Length, so the math span runs to the end and i
            // passes the length, ending the loop. An empty span such as "$$" adds no segments.
            int end = ClosingDollar(text, i + 1);
            new MathReader(text[(i + 1)..end], segments).Read();
            i = end + 1;
        }
        Flush(segments, plain, LatexInlineStyle.Normal, math: false);
        return segments;
    }

    private static int ClosingDollar(string text, int from)
    {
        for (int i = from; i < text.Length; i++)
        {
            // A backslash skips the next character, so "\$" inside math does not close the span.
            // ReadAtom later maps it to "$" through Symbols.
            if (text[i] == '\\') { i++; continue; }
            if (text[i] == '$') return i;
        }
        return text.Length;
    }

    private static void Flush(List<InlineSegment> segments, StringBuilder text, LatexInlineStyle style, bool math)
    {
        if (text.Length == 0) return;
        segments.Add(new InlineSegment(text.ToString(), style, math));
        text.Clear();
    }

    /// <summary>Reads one math span into segments; a change of style or of upright/slanted starts a new segment.</summary>
    private sealed class MathReader(string source, List<InlineSegment> segments)
    {
        /// <summary>
        /// ReadNested swaps _source and _pos, but _run and its style and slant persist, so text
        /// read inside a group can merge with the run before it.
        /// </summary>
        private string _source = source;
        private int _pos;
        private LatexInlineStyle _style = LatexInlineStyle.Normal;
        private readonly StringBuilder _run = new();
        private LatexInlineStyle _runStyle = LatexInlineStyle.Normal;
        private bool _runMath = true;

        public void Read()
        {
            // Reading starts slanted at Normal style, and the final Flush emits whatever run is
            // still open.
            ReadAll(math: true);
            Flush();
        }

        /// <summary>Reads the rest of the current source at the current style.</summary>
        private void ReadAll(bool math)
        {
            while (_pos < _source.Length)
            {
                char c = _source[_pos];
                // Scripts only start at Normal style, so a '_' or '^' inside a script is appended
                // as text. For example, "x_{a_b}" gives "x" and then subscript "a_b". A trailing
                // '_' or '^' is also kept as text.
                if (c is '_' or '^' && _pos + 1 < _source.Length && _style == LatexInlineStyle.Normal)
                {
                    _pos++;
                    string script = ReadArgument();
                    _style = c == '_' ? LatexInlineStyle.Subscript : LatexInlineStyle.Superscript;
                    ReadNested(script, math);
                    _style = LatexInlineStyle.Normal;
                    continue;
                }
                ReadAtom(math);
            }
        }

        /// <summary>Reads a piece (a script's or a command's group) in place of the current source.</summary>
        private void ReadNested(string piece, bool math)
        {
            // The saved _pos already lies past the argument, because ReadArgument advanced it
            // before this call.
            var (outerSource, outerPos) = (_source, _pos);
            (_source, _pos) = (piece, 0);
            ReadAll(math);
            (_source, _pos) = (outerSource, outerPos);
        }

        /// <summary>A braced group's inside, a command, or one character.</summary>
        private string ReadArgument()
        {
            while (_pos < _source.Length && _source[_pos] == ' ') _pos++;
            if (_pos >= _source.Length) return "";
            if (_source[_pos] == '{')
            {
                // end starts on the '{', so the first pass raises depth to 1. Escaped braces skip
                // the depth count, and an unclosed group runs to the end of the source.
                int depth = 0, start = _pos + 1, end = _pos;
                for (; end < _source.Length; end++)
                {
                    if (_source[end] == '\\') { end++; continue; }
                    if (_source[end] == '{') depth++;
                    else if (_source[end] == '}' && --depth == 0) break;
                }
                _pos = Math.Min(end + 1, _source.Length);
                return _source[start..Math.Min(end, _source.Length)];
            }
            if (_source[_pos] == '\\')
            {
                int start = _pos++;
                while (_pos < _source.Length && char.IsLetter(_source[_pos])) _pos++;
                // A backslash before a non-letter takes that one character too, so "\," forms a
                // two-character argument.
                if (_pos == start + 1 && _pos < _source.Length) _pos++;
                return _source[start.._pos];
            }
            // Otherwise one character is the argument, as in "x^2".
            return _source[_pos++].ToString();
        }

        private void ReadAtom(bool math)
        {
            char c = _source[_pos];
            // Bare grouping braces produce no text.
            if (c is '{' or '}')
            {
                _pos++;
                return;
            }
            if (c != '\\')
            {
                Append(c.ToString(), math);
                _pos++;
                return;
            }

            int start = ++_pos;
            while (_pos < _source.Length && char.IsLetter(_source[_pos])) _pos++;
            if (_pos == start && _pos < _source.Length) _pos++;
            string name = _source[start.._pos];
            if (name is "mathrm" or "text" or "textrm" or "operatorname" or "mathit")
            {
                // Only \mathit content stays slanted. The other commands set their argument
                // upright, so "\mathrm{dx}" gives upright "dx".
                ReadNested(ReadArgument(), name == "mathit");
            }
            else if (Symbols.TryGetValue(name, out var symbol))
            {
                // A symbol keeps the slant only if it starts with a letter. For example, \alpha
                // stays slanted, while \le shows "≤" upright.
                Append(symbol, math && char.IsLetter(symbol[0]));
            }
            else
            {
                // An unknown command shows its bare name upright, so "\cot" becomes "cot".
                Append(name, false);
            }
        }

        private void Append(string text, bool math)
        {
            // A change of style or slant closes the open run. For example, "x^2y" gives three
            // segments: "x", superscript "2", and "y".
            if (_run.Length > 0 && (_style != _runStyle || math != _runMath)) Flush();
            _runStyle = _style;
            _runMath = math;
            _run.Append(text);
        }

        private void Flush()
        {
            if (_run.Length == 0) return;
            segments.Add(new InlineSegment(_run.ToString(), _runStyle, _runMath));
            _run.Clear();
        }
    }
}
