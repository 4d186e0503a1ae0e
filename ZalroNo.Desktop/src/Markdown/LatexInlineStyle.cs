/*
 * Inline LaTeX text style: normal, subscript or superscript.
 */
namespace ZalroNo.Desktop.Markdown;

public enum LatexInlineStyle
{
    Normal = 0,
    Subscript = 1,
    Superscript = 2,
}
