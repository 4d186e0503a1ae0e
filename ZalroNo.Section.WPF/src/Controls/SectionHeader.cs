using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The heading a card opens with: a letter-spaced name, its clause reference beneath, an optional
/// explanation behind an <i>i</i> mark, and optional trailing content.
/// </summary>
[ContentProperty(nameof(InfoContent))]
[TemplatePart(Name = LabelPartName, Type = typeof(TextBlock))]
public sealed class SectionHeader : Control
{
	/// <summary>
	/// The template part the name is written into.
	/// </summary>
	private const string LabelPartName = "PART_Label";

	/// <summary>
	/// The heading's name.
	/// </summary>
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
		nameof(Text), typeof(string), typeof(SectionHeader), new FrameworkPropertyMetadata(OnTextChanged));

	/// <summary>
	/// The name's clause reference, shown below it.
	/// </summary>
	public static readonly DependencyProperty ReferenceProperty = DependencyProperty.Register(
		nameof(Reference), typeof(string), typeof(SectionHeader), new FrameworkPropertyMetadata());

	/// <summary>
	/// The explanation the <i>i</i> beside the name opens.
	/// </summary>
	public static readonly DependencyProperty InfoContentProperty = DependencyProperty.Register(
		nameof(InfoContent), typeof(object), typeof(SectionHeader), new FrameworkPropertyMetadata());

	/// <summary>
	/// The tool tip on the <i>i</i> mark.
	/// </summary>
	public static readonly DependencyProperty InfoToolTipProperty = DependencyProperty.Register(
		nameof(InfoToolTip), typeof(string), typeof(SectionHeader), new FrameworkPropertyMetadata());

	/// <summary>
	/// Content placed after the heading.
	/// </summary>
	public static readonly DependencyProperty TrailingProperty = DependencyProperty.Register(
		nameof(Trailing), typeof(object), typeof(SectionHeader), new FrameworkPropertyMetadata());

	/// <summary>
	/// Whether the heading marks a continuation.
	/// </summary>
	public static readonly DependencyProperty ContinuationProperty = DependencyProperty.Register(
		nameof(Continuation), typeof(bool), typeof(SectionHeader), new FrameworkPropertyMetadata(false));

	/// <summary>
	/// The template's label part, if any.
	/// </summary>
	private TextBlock? _label;
	/// <summary>
	/// gets or assigns the heading's name
	/// </summary>
	public string? Text
	{
		// Text is the only property here with a change callback. Reference, InfoToolTip, Trailing
		// and Continuation have none in this class.
		get { return (string?)GetValue(TextProperty); }
		set { SetValue(TextProperty, value); }
	}

	/// <summary>
	/// gets or assigns the clause reference
	/// </summary>
	public string? Reference
	{
		get { return (string?)GetValue(ReferenceProperty); }
		set { SetValue(ReferenceProperty, value); }
	}

	/// <summary>
	/// gets or assigns the explanation the <i>i</i> mark opens
	/// </summary>
	public object? InfoContent
	{
		// This is the ContentProperty, so child content written inside a SectionHeader element in
		// XAML lands here, not in Text.
		get { return GetValue(InfoContentProperty); }
		set { SetValue(InfoContentProperty, value); }
	}

	/// <summary>
	/// gets or assigns the tool tip on the <i>i</i> mark
	/// </summary>
	public string? InfoToolTip
	{
		get { return (string?)GetValue(InfoToolTipProperty); }
		set { SetValue(InfoToolTipProperty, value); }
	}

	/// <summary>
	/// gets or assigns the content placed after the heading
	/// </summary>
	public object? Trailing
	{
		get { return GetValue(TrailingProperty); }
		set { SetValue(TrailingProperty, value); }
	}

	/// <summary>
	/// gets or assigns a value indicating whether the heading marks a continuation
	/// </summary>
	public bool Continuation
	{
		get { return (bool)GetValue(ContinuationProperty); }
		set { SetValue(ContinuationProperty, value); }
	}

	/// <summary>
	/// Picks up the label part and writes the name into it.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// The as cast leaves _label null when the template lacks the part or the part is not a
		// TextBlock, instead of throwing.
		this._label = this.GetTemplateChild(LabelPartName) as TextBlock;

		// Text may be set before any template is applied, when OnTextChanged finds no label, so
		// the name is written again once the part exists.
		this.WriteLabel();
	}

	/// <summary>
	/// Rewrites the label when the name changes.
	/// </summary>
	private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SectionHeader)d).WriteLabel();

	/// <summary>
	/// Writes the name into the label with letter spacing.
	/// </summary>
	private void WriteLabel()
	{
		// Without a label the write is skipped; OnApplyTemplate catches it up later.
		if (this._label != null)
		{
			// A null Text is passed through as it stands.
			LetterSpacing.RewriteText(this._label, this.Text);
		}
	}
}
