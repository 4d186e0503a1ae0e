using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A templated popup stating where a figure came from: a title naming the figure and a line of text.
/// </summary>
public sealed class ProvenancePopup : Control
{
	/// <summary>
	/// The figure's name.
	/// </summary>
	public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
		nameof(Title), typeof(string), typeof(ProvenancePopup), new FrameworkPropertyMetadata());

	/// <summary>
	/// The provenance text.
	/// </summary>
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
		nameof(Text), typeof(string), typeof(ProvenancePopup), new FrameworkPropertyMetadata());

	/// <summary>
	/// gets or assigns the figure's name
	/// </summary>
	public string? Title
	{
		// No change callback is registered; a template reading Title picks up changes only through
		// its own binding.
		get { return (string?)GetValue(TitleProperty); }
		set { SetValue(TitleProperty, value); }
	}

	/// <summary>
	/// gets or assigns the provenance text
	/// </summary>
	public string? Text
	{
		// The metadata carries no flags, so changing the text does not itself invalidate measure
		// or arrange.
		get { return (string?)GetValue(TextProperty); }
		set { SetValue(TextProperty, value); }
	}
}
