using System.Collections.Immutable;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.SectionPicker
{
    /// <summary>
    /// One sheet row: a label, a value and its unit, and optionally the derivation
    /// popup behind the value cell and the footnote text under it.
    /// </summary>
    public readonly record struct SpecSheetRow(
        string Label,
        string Value,
        string Unit,
        PopupContent? Derivation = null,
        string? Note = null);
}
