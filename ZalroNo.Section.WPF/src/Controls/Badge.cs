using ZalroNo.Section.Core.ViewModels;

using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;


/// <summary>
/// The single status indicator — one pill that carries both a verdict's <see cref="Mark"/> and its text,
/// so the mark and its label are one element and can never be authored or styled apart. What "status"
/// means belongs to the data it reports, never to this control.
/// </summary>
public sealed class Badge : Control {
	/// <summary>
	/// The mark this badge renders, recomputed whenever <see cref="Kind"/> or <see cref="Status"/> changes.
	/// </summary>
	public StatusMark Mark => (StatusMark)GetValue(MarkProperty);

	/// <summary>
	/// True renders the page headline caliber; false the inline caliber.
	/// </summary>
	public static readonly DependencyProperty IsHeadlineProperty =
		DependencyProperty.Register(
			nameof(IsHeadline),
			typeof(bool),
			typeof(Badge),
			new FrameworkPropertyMetadata(false));

	/// <summary>
	/// The role — whether the mark is a verdict or supplementary metadata. Metadata is the default.
	///
	/// The mark is derived, not bound, so a role change must recompute it: that is why the callback exists.
	/// </summary>
	public static readonly DependencyProperty KindProperty =
		DependencyProperty.Register(
			nameof(Kind),
			typeof(BadgeKind),
			typeof(Badge),
			new FrameworkPropertyMetadata(
				BadgeKind.Metadata,
				(badge, _) => ((Badge)badge).Remark()));

	/// <summary>
	/// Metadata always yields None, whatever Status holds. Setting through the private key is the
	/// only way to write the read-only Mark.
	/// </summary>
	private void Remark() => SetValue(
		MarkKey,
		Kind == BadgeKind.Verdict ? MarkOf(Status) : new StatusMark.None());


	/// <summary>
	/// The one encoding of a verdict's status into its mark. The switch is exhaustive over
	/// <see cref="BadgeStatus"/> with no discard arm, so an unmapped status throws rather than silently
	/// inheriting a mark.
	/// </summary>
	private static StatusMark MarkOf(BadgeStatus status) =>
		status switch {
			BadgeStatus.Neutral => new StatusMark.None(),
			BadgeStatus.Pass => new StatusMark.Pass(),
			BadgeStatus.Warning => new StatusMark.None(),
			BadgeStatus.Fail => new StatusMark.Fail(),
			BadgeStatus.Information => new StatusMark.Information(),
			// Idle faces, not findings — the slot for a not-yet-run suite and for one under way.
			BadgeStatus.NotRun => new StatusMark.NotRun(),
			BadgeStatus.Calculating => new StatusMark.Calculating(),
		};

	/// <summary>
	/// Static fields initialize in textual order, so MarkKey must stay above MarkProperty; moved
	/// below it, MarkProperty would read a null key and the type initializer would throw.
	/// </summary>
	private static readonly DependencyPropertyKey MarkKey =
		DependencyProperty.RegisterReadOnly(
			nameof(Mark),
			typeof(StatusMark),
			typeof(Badge),
			new FrameworkPropertyMetadata(new StatusMark.None()));

	/// <summary>
	/// The read-only mark; it stays <c>None</c> while the badge is in its Metadata role.
	/// </summary>
	public static readonly DependencyProperty MarkProperty =
		MarkKey.DependencyProperty;

	/// <summary>
	/// The verdict the mark renders — one decision per instance, made at the call site.
	///
	/// Its callback recomputes <see cref="MarkProperty"/>.
	/// </summary>
	public static readonly DependencyProperty StatusProperty =
		DependencyProperty.Register(
			nameof(Status),
			typeof(BadgeStatus),
			typeof(Badge),
			new FrameworkPropertyMetadata(
				BadgeStatus.Neutral,
				(badge, _) => ((Badge)badge).Remark()));

	/// <summary>
	/// The label, always beside the mark — a mark carries no sentence of its own.
	///
	/// Deliberately unfiltered: the text is shown exactly as the producer supplied it.
	/// </summary>
	public static readonly DependencyProperty TextProperty =
		DependencyProperty.Register(
			nameof(Text),
			typeof(string),
			typeof(Badge),
			new FrameworkPropertyMetadata(null));

	/// <summary>True renders the page headline; false the inline metadata/control caliber.</summary>
	public bool IsHeadline {
		get => (bool)GetValue(IsHeadlineProperty);
		set => SetValue(IsHeadlineProperty, value);
	}

	/// <summary>The badge's role — Verdict or Metadata (the default).</summary>
	public BadgeKind Kind {
		get => (BadgeKind)GetValue(KindProperty);
		set => SetValue(KindProperty, value);
	}

	/// <summary>The producer's verdict for this instance — VERDICT roles only; Metadata ignores it.</summary>
	public BadgeStatus Status {
		get => (BadgeStatus)GetValue(StatusProperty);
		set => SetValue(StatusProperty, value);
	}

	/// <summary>The badge's caption — verbatim.</summary>
	public string Text {
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}
}
