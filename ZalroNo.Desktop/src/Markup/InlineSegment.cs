using ZalroNo.Desktop.Markdown;

namespace ZalroNo.Desktop.Markup;

/// <summary>
/// One run of a text with inline math: its characters, where it sits against the baseline, and whether it is
/// math (set slanted at regular size) or plain text (upright, also <c>\mathrm{…}</c> inside math).
/// </summary>
public sealed record InlineSegment(string Text, LatexInlineStyle Style, bool Math);
