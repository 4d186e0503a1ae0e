/*
 * Exposes one picker parameter as a bindable row whose Value holds no number of its own: reads and
 * writes pass through the supplied delegates. The internal constructor ties those delegates to the
 * picker's parametric draft and its SetParameter for one dimension. Since nothing is stored,
 * bindings see changes made elsewhere only after Refresh.
 */
using System;
using ReactiveUI;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// A picker parameter row could not be released from <c>SectionPickerViewModel.Rows</c>:
/// ReactiveUI's deferred subscription would re-create <c>ParametricDraft</c>.
/// </summary>
public sealed class SectionParameterRow : ReactiveObject
{
	private string label;
	private string fieldId;
	private double minimum;
	private double smallChange;
	private Func<double?> read;
	private Action<double?> write;
	private string? hint;

	public SectionParameterRow(
		string label,
		string fieldId,
		double minimum,
		double smallChange,
		Func<double?> read,
		Action<double?> write,
		string? hint = null)
	{
		this.label = label;
		this.fieldId = fieldId;
		this.minimum = minimum;
		this.smallChange = smallChange;
		this.read = read;
		this.write = write;
		this.hint = hint;
	}

	/// <summary>The row's identity; a dimension contributes rows to every family
	/// sharing it.</summary>
	internal SectionParameterRow(SectionPickerViewModel picker, Dimension dimension)
		: this(
			label: dimension.DisplayName,
			fieldId: $"{dimension.Tag}PickerField",
			minimum: 50,
			smallChange: 50,
			read: () =>
			{
				// Without a parametric draft there is no geometry to read, so the row shows null
				// rather than a default.
				ParametricSectionDraft? draft = picker.ParametricDraft;
				return draft is null ? null : dimension.Get(draft.Geometry);
			},
			write: value => picker.SetParameter(dimension, value))
	{
	}

	public string Label => label;
	public string FieldId => fieldId;
	public double Minimum => minimum;
	public double SmallChange => smallChange;
	public string? Hint => hint;

	public double? Value
	{
		get => read();
		set => write(value);
	}

	/// <summary>
	/// Neither the getter nor the setter raises change notification, so call this whenever the
	/// underlying geometry changes.
	/// </summary>
	internal void Refresh() => this.RaisePropertyChanged(nameof(Value));
}
