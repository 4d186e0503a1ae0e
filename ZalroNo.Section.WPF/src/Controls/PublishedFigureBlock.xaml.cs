using System.Windows;
using System.Windows.Controls;

using ZalroNo.Desktop.Markup;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// One published figure, its <i>nominal</i> rendering, then its published <i>actual</i>
/// figure when one is published too, and the source it is owed.
/// </summary>
public partial class PublishedFigureBlock : UserControl
{
	/// <summary>
	/// The figure, as laid down; display only.
	/// </summary>
	public static readonly DependencyProperty FiguresProperty = DependencyProperty.Register(
		nameof(Figures), typeof(string), typeof(PublishedFigureBlock), new PropertyMetadata(OnShownChanged));

	/// <summary>
	/// The published <i>actual</i> figure, rendered beside the <i>nominal</i> one when published.
	/// </summary>
	public static readonly DependencyProperty DivergenceProperty = DependencyProperty.Register(
		nameof(Divergence), typeof(string), typeof(PublishedFigureBlock), new PropertyMetadata(OnShownChanged));

	/// <summary>
	/// The citation the figure is owed.
	/// </summary>
	public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
		nameof(Source), typeof(string), typeof(PublishedFigureBlock), new PropertyMetadata(OnShownChanged));

	/// <summary>
	/// The widest the text may run; infinity by default.
	/// </summary>
	public static readonly DependencyProperty TextMaxWidthProperty = DependencyProperty.Register(
		nameof(TextMaxWidth), typeof(double), typeof(PublishedFigureBlock), new PropertyMetadata(double.PositiveInfinity));

	/// <summary>
	/// Initializes a new instance of the <see cref="PublishedFigureBlock"/> class.
	/// </summary>
	public PublishedFigureBlock() => InitializeComponent();

	/// <summary>
	/// gets or assigns the widest the text may run; <c>double.PositiveInfinity</c> by default
	/// </summary>
	public double TextMaxWidth
	{
		// The XAML binds the panel's MaxWidth to this by element name; the infinite default leaves
		// the width unbounded.
		get { return (double)GetValue(TextMaxWidthProperty); }
		set { SetValue(TextMaxWidthProperty, value); }
	}

	/// <summary>
	/// gets or assigns the figure; null collapses the block
	/// </summary>
	public string? Figures
	{
		get { return (string?)GetValue(FiguresProperty); }
		set { SetValue(FiguresProperty, value); }
	}

	/// <summary>
	/// gets or assigns the published actual figure; null or empty leaves nothing drawn
	/// </summary>
	public string? Divergence
	{
		get { return (string?)GetValue(DivergenceProperty); }
		set { SetValue(DivergenceProperty, value); }
	}

	/// <summary>
	/// gets or assigns the source the figure is owed
	/// </summary>
	public string? Source
	{
		get { return (string?)GetValue(SourceProperty); }
		set { SetValue(SourceProperty, value); }
	}

	/// <summary>
	/// Writes the figure, its divergence and its source into the block.
	/// </summary>
	private static void OnShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// All three properties share this callback, so any one change rewrites every line from the
		// current values.
		var block = (PublishedFigureBlock)d;

		// Null is written as an empty string, so a cleared value replaces the old text rather than
		// leaving it in place.
		InlineMath.SetText(block.FiguresText, block.Figures ?? "");
		InlineMath.SetText(block.DivergenceText, block.Divergence ?? "");
		// The divergence line collapses on null or empty.
		block.DivergenceText.Visibility = string.IsNullOrEmpty(block.Divergence) ? Visibility.Collapsed : Visibility.Visible;

		// The source goes in as plain text, not through InlineMath.
		block.SourceText.Text = block.Source ?? "";

		// Only a null figure collapses the whole block; an empty string keeps it visible. The
		// callback runs only on a change, so the block keeps its default visibility until one of
		// the three is first set.
		block.Visibility = block.Figures == null ? Visibility.Collapsed : Visibility.Visible;
	}
}
