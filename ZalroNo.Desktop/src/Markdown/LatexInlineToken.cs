namespace ZalroNo.Desktop.Markdown;

/// <summary>
/// A piece of inline LaTeX text together with its display style.
/// </summary>
public sealed record LatexInlineToken(string Text, LatexInlineStyle Style);
