namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// A value-axis segment: the open set (<c>T</c>, <c>T/8</c>, <c>T/2</c>) offered by
/// search, the kind's own set (sections, wide sections, slabs) offered to reuse.
/// </summary>
public sealed record SectionSegment(string Value, string Label, bool IsDoor)
{
	/// <summary>
	/// Spoken text is always the visible label.
	/// </summary>
	public string AccessibleName => Label;
}
