/*
 * Placement styles for inline LaTeX text: normal, subscript or superscript.
 */
namespace ZalroNo.Desktop.Markdown;

public enum LatexInlineStyle
{
    Normal,
    Subscript,
    Superscript
}
