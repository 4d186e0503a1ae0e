using ReactiveUI.SourceGenerators;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Settings;

/// <summary>
/// One choice in a settings dropdown, with the screen reader announcement a bare name cannot
/// provide.
///
/// Name carries no suffix and nothing appends one after the fact: Name is what the combo shows
/// closed, so an annotated name would restate the unavailable state there. The reason lives on
/// <see cref="Unavailable"/>, and <see cref="AccessibleName"/> appends its
/// <see cref="UnavailableReason.Spoken"/> text when the choice is unavailable.
/// </summary>
public abstract partial class SettingsChoiceOption : ReactiveObject
{
	/// <summary>
	/// The choice's own wording: what an open list and the combo's closed row show.
	/// </summary>
	public required string Name { get; init; }

	/// <summary>
	/// The choice's description.
	/// </summary>
	public string? Description { get; init; }

	/// <summary>
	/// The choice's identifier, by which a stored setting is matched back to this choice.
	/// </summary>
	public string? Key { get; init; }

	/// <summary>
	/// The typed reason this choice is unavailable, or <c>null</c> when it is usable; this is the
	/// one truth <see cref="IsAvailable"/> reads.
	/// </summary>
	public UnavailableReason? Unavailable { get; init; }

	/// <summary>
	/// Whether this choice is usable, complementing <see cref="Unavailable"/>.
	/// </summary>
	public bool IsAvailable => Unavailable is null;

	/// <summary>
	/// The generator turns this field into IsSelected, which raises change notifications. A bound
	/// dropdown can then follow selection changes made from either side.
	/// </summary>
	[Reactive]
	private bool _isSelected;

	/// <summary>
	/// What a screen reader announces for this choice: its name, then the spoken reason when the
	/// choice is unavailable. The appended copy is <see cref="UnavailableReason.Spoken"/>, so a
	/// reader hears one statement however the choice is reached.
	/// </summary>
	public string AccessibleName =>
		Unavailable is null ? Name : Name + ", " + Unavailable.Spoken;
}

/// <summary>
/// One typed choice in a settings dropdown: its value.
/// </summary>
public sealed class SettingsChoiceOption<T> : SettingsChoiceOption
{
	/// <summary>
	/// The typed payload a selection yields. It is required, so no option can be built without a
	/// value. The non-generic base still gives the view one shared shape for names, keys,
	/// availability and selection.
	/// </summary>
	public required T Value { get; init; }
}
