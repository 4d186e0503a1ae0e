namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A footnote a sentence carries: the mark that refers to it, the word it is attached to,
/// and the footnote's text.
/// </summary>
public sealed record Footnote(string Mark, string Word, string Text);
