namespace ZalroNo.Desktop.Markdown;

/// <summary>
/// Splits inline LaTeX into runs: <c>_{...}</c> and <c>_x</c> give subscript runs,
/// <c>^{...}</c> and <c>^x</c> superscript runs, and everything else normal runs.
/// </summary>
public static class LatexInlineTokenizer
{
    public static IReadOnlyList<LatexInlineToken> Tokenize(string latex)
    {
        var tokens = new List<LatexInlineToken>();
        var normal = new System.Text.StringBuilder();

        int index = 0;
        while (index < latex.Length)
        {
            char c = latex[index];
            // A '_' or '^' with nothing after it is kept as text.
            if (c is not ('_' or '^') || index + 1 == latex.Length)
            {
                normal.Append(c);
                index++;
                continue;
            }

            var style = c == '_' ? LatexInlineStyle.Subscript : LatexInlineStyle.Superscript;
            string script;
            if (latex[index + 1] == '{')
            {
                // The group runs to its matching brace; an unclosed group runs to the end.
                int depth = 0;
                int end = index + 1;
                for (; end < latex.Length; end++)
                {
                    if (latex[end] == '{') depth++;
                    else if (latex[end] == '}' && --depth == 0) break;
                }
                script = latex[(index + 2)..Math.Min(end, latex.Length)];
                index = end + 1;
            }
            else
            {
                script = latex[index + 1].ToString();
                index += 2;
            }

            if (normal.Length > 0)
            {
                tokens.Add(new LatexInlineToken(normal.ToString(), LatexInlineStyle.Normal));
                normal.Clear();
            }
            tokens.Add(new LatexInlineToken(script, style));
        }

        if (normal.Length > 0)
            tokens.Add(new LatexInlineToken(normal.ToString(), LatexInlineStyle.Normal));
        return tokens;
    }
}
