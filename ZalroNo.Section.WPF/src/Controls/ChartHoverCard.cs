using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The shared value-hover card over a plot. It is positioned through its <see cref="Transform"/> and starts
/// hidden, never taking hits or focus.
/// </summary>
public sealed class ChartHoverCard : ContentControl {
	public TranslateTransform Transform { get; } = new();
	public ChartHoverCard() {
		// Callers move the card by changing Transform's X and Y; a render transform shifts it
		// without a new layout pass.
		RenderTransform = Transform;
		Visibility = Visibility.Collapsed;
		// Off for hit-testing, so the pointer over the card still reaches the plot beneath it.
		IsHitTestVisible = false;
		Focusable = false;
		IsTabStop = false;
		// Top-left alignment makes the translate offsets count from the host's top-left corner.
		HorizontalAlignment = HorizontalAlignment.Left;
		VerticalAlignment = VerticalAlignment.Top;
	}

	/// <summary>The card's title line, or null.</summary>
	public string? Title {
		get => (string?)GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	public static readonly DependencyProperty TitleProperty =
		DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChartHoverCard), new PropertyMetadata(null));
}
