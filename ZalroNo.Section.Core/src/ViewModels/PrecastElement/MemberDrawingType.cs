using System.Linq;
using System.Text.RegularExpressions;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Splits the text describing a member's type into runs, marking those that read as code:
/// code labels, figures, and the units, positions and joiners that belong to them.
/// </summary>
public static partial class MemberDrawingType
{
    private static readonly System.Collections.Immutable.ImmutableHashSet<string> Units = [
        "m", "mm", "cm", "kN", "kN/m", "kN/m²", "kN/m2", "kNm", "kN·m", "kNm/m", "N", "MPa", "GPa",
        "‰", "%", "d", "h", "y", "°C",
    ];

    private static readonly System.Collections.Immutable.ImmutableHashSet<string> Joiners =
        ["·", "=", "/", "to", "-", "±", "<", ">", "≤", "≥", "+", "×"];

    /// <summary>
    /// The code parts of <paramref name="parts"/> that follow one another are joined and split
    /// again into runs; all other parts pass through unchanged.
    /// </summary>
    public static System.Collections.Immutable.ImmutableArray<TextPart> Runs(System.Collections.Immutable.ImmutableArray<TextPart> parts)
    {
        System.Collections.Immutable.ImmutableArray<TextPart>.Builder runs = System.Collections.Immutable.ImmutableArray.CreateBuilder<TextPart>();
        System.Text.StringBuilder code = new();

        void Flush()
        {
            if (code.Length == 0)
                return;
            // Adjacent code parts are joined with no separator, then split again as one text.
            runs.AddRange(Runs(code.ToString()));
            code.Clear();
        }

        foreach (TextPart part in parts)
        {
            if (part.IsCode)
                code.Append(part.Text);
            else
            {
                Flush();
                runs.Add(part);
            }
        }
        Flush();

        return runs.ToImmutable();
    }

    /// <summary>
    /// The whitespace-separated tokens of <paramref name="text"/>, grouped into runs of code and
    /// plain text. Whitespace counts as code only between two code tokens.
    /// </summary>
    public static System.Collections.Immutable.ImmutableArray<TextPart> Runs(string text)
    {
        // The pattern splits the text into alternating whitespace and non-whitespace tokens with
        // nothing dropped, so the runs joined back together equal the input. Empty text gives no
        // runs.
        string[] tokens = Token().Matches(text).Select(static match => match.Value).ToArray();
        Kind[] kinds = tokens.Select(KindOf).ToArray();

        bool[] code = new bool[tokens.Length];
        // One forward pass: code[before] has already been decided because before < i. A position
        // decides by looking ahead at the next token's kind. Spaces stay plain here.
        for (int i = 0; i < tokens.Length; i++)
        {
            int before = Significant(kinds, i, -1), after = Significant(kinds, i, +1);
            code[i] = kinds[i] switch
            {
                Kind.Figure or Kind.Code => true,
                Kind.Unit => before >= 0 && code[before],
                Kind.Position => (after >= 0 && kinds[after] == Kind.Figure) || (before >= 0 && code[before]),
                Kind.Joiner => before >= 0 && code[before] && after >= 0 && OpensFigure(kinds, after),
                _ => false,
            };
        }

        // Whitespace between two code tokens joins them into one run.
        for (int i = 0; i < tokens.Length; i++)
            if (kinds[i] == Kind.Space)
            {
                int before = Significant(kinds, i, -1), after = Significant(kinds, i, +1);
                code[i] = before >= 0 && after >= 0 && code[before] && code[after];
            }

        System.Collections.Immutable.ImmutableArray<TextPart>.Builder parts =
            System.Collections.Immutable.ImmutableArray.CreateBuilder<TextPart>();
        for (int i = 0; i < tokens.Length; i++)
        {
            // A token with the same marking as the last run extends that run instead of starting a
            // new one.
            if (parts.Count > 0 && parts[^1].IsCode == code[i])
                parts[^1] = parts[^1] with { Text = parts[^1].Text + tokens[i] };
            else
                parts.Add(new TextPart(tokens[i], code[i]));
        }

        return parts.ToImmutable();
    }

    // ── Classification ──────────────────────────────────────────────────────────────────────

    private enum Kind { Space, Word, Figure, Code, Unit, Position, Joiner }

    /// <summary>A joiner opens a figure when what follows it is a figure itself.</summary>
    private static bool OpensFigure(Kind[] kinds, int at) => kinds[at] switch
    {
        Kind.Figure or Kind.Code or Kind.Unit => true,
        Kind.Position => Significant(kinds, at, +1) is var next && next >= 0 && kinds[next] == Kind.Figure,
        _ => false,
    };

    private static int Significant(Kind[] kinds, int from, int step)
    {
        // Returns -1 when only spaces, or nothing, lie in that direction.
        for (int i = from + step; i >= 0 && i < kinds.Length; i += step)
            if (kinds[i] != Kind.Space)
                return i;
        return -1;
    }

    private static Kind KindOf(string token) => token switch
    {
        _ when string.IsNullOrWhiteSpace(token) => Kind.Space,
        _ when token.Any(char.IsAsciiDigit) => Kind.Figure,
        "x" or "y" or "z" => Kind.Position,
        _ when Units.Contains(token.TrimEnd(',', ';', ')')) => Kind.Unit,
        _ when Joiners.Contains(token) => Kind.Joiner,
        _ when CodeWord().IsMatch(token.TrimEnd(',', ';', ':')) => Kind.Code,
        _ => Kind.Word,
    };

    [GeneratedRegex(@"\s+|\S+")]
    private static partial Regex Token();

    /// <summary>
    /// Needs a capital letter and at least one more capital, '/', '·' or '-', for example "HE-A".
    /// </summary>
    [GeneratedRegex(@"^[A-Z][A-Z/·\-]+$")]
    private static partial Regex CodeWord();
}
