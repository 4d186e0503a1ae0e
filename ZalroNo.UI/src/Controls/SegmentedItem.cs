using System.Windows.Markup;

namespace ZalroNo.UI.Controls;

/// <summary>
/// One segment of a <see cref="SegmentedControl"/>: a short label or, where
/// <see cref="Content"/> is set, richer content for a segment that needs more
/// than its name (e.g. "Stress (+)").
/// </summary>
[ContentProperty(nameof(Content))]
public record SegmentedItem
{
	/// <summary>Plain label: what most of the control's callers want to show.</summary>
	public string Label { get; init; } = "";

	/// <summary>
	/// A content override for a segment that needs more than its plain label
	/// suggests. When null, that segment's visual is its plain <see cref="Label"/>
	/// instead. XAML authors can populate this directly from the markup's
	/// <c>&lt;my:SegmentedItem&gt;</c> element.
	/// </summary>
	public object? Content { get; init; }

	/// <summary>The value that selecting this segment stands for. Empty unless
	/// the caller sets it.</summary>
	public string Value { get; init; } = "";

	/// <summary>Whether this segment can be selected.</summary>
	public bool IsEnabled { get; init; } = true;
}
