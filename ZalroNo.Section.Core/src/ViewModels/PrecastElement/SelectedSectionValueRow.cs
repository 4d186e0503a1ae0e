namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One row of the single-column view of the section-values table. <see cref="Label"/> is
/// the row's short name ("Area", "Centroid", "Second moment", "Top modulus", "Bottom
/// modulus"); <see cref="ToolTip"/> is the long name.
/// </summary>
public sealed record SelectedSectionValueRow(string Label, string Formula, string Value, string Unit, string ToolTip);
