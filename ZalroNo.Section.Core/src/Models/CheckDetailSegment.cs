using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Models;

/// <summary>
/// One piece of a check's working: a run of text, or a formula as LaTeX.
/// </summary>
/// <remarks>
/// Not a string of LaTeX over plain runs: a working can mix prose and formulae, and each piece renders as what it is.
/// </remarks>
public record CheckDetailSegment(string Content, bool IsLatex)
{
    public static CheckDetailSegment Text(string text) => new(text, false);

    /// <summary>
    /// Only LaTeX goes through UprightSubscripts. Text is stored as given.
    /// </summary>
    public static CheckDetailSegment Latex(string latex) => new(SymbolText.UprightSubscripts(latex), true);

    /// <summary>
    /// A line of prose with the math in it: the text around each <c>$…$</c> becomes text runs, one per word with its
    /// trailing space (<c>(?&lt;= )</c>), and what's between the delimiters becomes a run of LaTeX.
    /// </summary>
    public static IEnumerable<CheckDetailSegment> Prose(string inlineMath)
    {
        var pieces = inlineMath.Split('$');
        for (var i = 0; i < pieces.Length; i++)
        {
            // Odd-indexed pieces lie between delimiters. For example, "a $x$ b" splits to "a ",
            // "x" and " b". An unmatched '$' makes the tail after it LaTeX.
            if (i % 2 == 1)
            {
                yield return Latex(pieces[i]);
                continue;
            }

            // Empty pieces, such as those around a leading "$x$", are dropped. " b" yields " " and
            // "b".
            foreach (var word in System.Text.RegularExpressions.Regex.Split(pieces[i], "(?<= )").Where(w => w.Length > 0))
            {
                yield return Text(word);
            }
        }
    }
}
