/*
 * Where an explanation glyph goes: nowhere, or after the caption, label or formula.
 */
namespace ZalroNo.Desktop.Converters;

public enum ExplanationGlyphSlot
{
    None = 0,
    AfterCaption = 1,
    AfterLabel = 2,
    AfterFormula = 3,
}
