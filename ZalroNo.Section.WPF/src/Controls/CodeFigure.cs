using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Documents;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// One captioned figure of a design code — its image, its caption and its kind.
/// </summary>
public sealed class CodeFigure : Control {
	public static readonly DependencyProperty SourceProperty =
		DependencyProperty.Register(
			nameof(Source),
			typeof(ImageSource),
			typeof(CodeFigure),
			new FrameworkPropertyMetadata(null));

	public static readonly DependencyProperty CaptionProperty =
		DependencyProperty.Register(
			nameof(Caption),
			typeof(string),
			typeof(CodeFigure),
			new FrameworkPropertyMetadata(null));

	public static readonly DependencyProperty KindProperty =
		DependencyProperty.Register(
			nameof(Kind),
			typeof(CodeFigureKind),
			typeof(CodeFigure),
			new FrameworkPropertyMetadata(CodeFigureKind.Table));

	public ImageSource? Source {
		get => (ImageSource?)GetValue(SourceProperty);
		set => SetValue(SourceProperty, value);
	}

	public string? Caption {
		get => (string?)GetValue(CaptionProperty);
		set => SetValue(CaptionProperty, value);
	}

	public CodeFigureKind Kind {
		get => (CodeFigureKind)GetValue(KindProperty);
		set => SetValue(KindProperty, value);
	}
}

/// <summary>
/// The small in-window card a code figure opens on hover.
///
/// The card shows the rendering at its natural size, scrolling past the cap, and keeps the mouse wheel
/// inside its own scroll part.
/// </summary>
[ContentProperty(nameof(Content))]
[TemplatePart(Name = ScrollPartName, Type = typeof(ScrollViewer))]
public sealed class CodeFigurePopup : ContentControl {

	/// <summary>
	/// The card's ceiling on the figure's rendered height.
	/// </summary>
	public static readonly DependencyProperty MaxContentHeightProperty =
		DependencyProperty.Register(
			nameof(MaxContentHeight),
			typeof(double),
			typeof(CodeFigurePopup),
			new FrameworkPropertyMetadata(720.0));

	/// <summary>
	/// The small caption line under the title, or null.
	/// </summary>
	public static readonly DependencyProperty SubtitleProperty =
		DependencyProperty.Register(
			nameof(Subtitle),
			typeof(string),
			typeof(CodeFigurePopup),
			new FrameworkPropertyMetadata(null));

	/// <summary>
	/// The template must give its ScrollViewer this name, or wheel containment is skipped.
	/// </summary>
	private const string ScrollPartName = "PART_Scroll";

	/// <summary>
	/// Holds the wheel containment for the current template's scroll part; replaced on every
	/// re-template.
	/// </summary>
	private IDisposable? _wheelContainment;

	public double MaxContentHeight {
		get => (double)GetValue(MaxContentHeightProperty);
		set => SetValue(MaxContentHeightProperty, value);
	}

	/// <summary>
	/// The caption line under the title. Null hides it.
	/// </summary>
	public string? Subtitle {
		get => (string?)GetValue(SubtitleProperty);
		set => SetValue(SubtitleProperty, value);
	}

	public override void OnApplyTemplate() {
		base.OnApplyTemplate();
		// Releases the containment bound to the previous template's scroll part before binding the
		// new one, so a re-applied template leaves no second hook behind.
		_wheelContainment?.Dispose();
		// A template without the scroll part yields null rather than throwing.
		_wheelContainment = GetTemplateChild(ScrollPartName) is ScrollViewer scroll
			? PopupWheelHelper.ContainWheel(this, scroll)
			: null;
	}
}
/// <summary>
/// Hosts one item's content at <see cref="SpanWidth"/> while reporting a desired width of zero, so each
/// item overflows its own cell instead of wrapping or forcing a horizontal scrollbar, and labels stay on
/// one line.
/// </summary>
public class ColumnSpanPanel : Panel {
	public static readonly DependencyProperty SpanWidthProperty =
		DependencyProperty.Register(
			nameof(SpanWidth),
			typeof(double),
			typeof(ColumnSpanPanel),
			new FrameworkPropertyMetadata(
				0.0,
				FrameworkPropertyMetadataOptions.AffectsMeasure));

	public double SpanWidth {
		get => (double)GetValue(SpanWidthProperty);
		set => SetValue(SpanWidthProperty, value);
	}

	protected override Size MeasureOverride(Size availableSize) {
		// Children lay out at the span, not the cell width, so text stays on one line and heights
		// come from that width.
		double children = Span(availableSize.Width);
		double height = 0;
		foreach (UIElement child in InternalChildren) {
			child.Measure(new Size(children, availableSize.Height));
			height = Math.Max(height, child.DesiredSize.Height);
		}
		// Width deliberately kept at 0: a panel reporting a generous width here would let its column
		// claim space in a space-distributing parent. Each column overflows by painting its own content
		// at the span width instead.
		return new Size(0, height);
	}

	protected override Size ArrangeOverride(Size finalSize) {
		double children = Span(finalSize.Width);
		foreach (UIElement child in InternalChildren) {
			// Every child occupies the same span, from the left: overflow goes one way — right.
			child.Arrange(new Rect(0, 0, children, finalSize.Height));
		}
		// The panel itself takes the slot it is given; only its children extend to the span.
		return finalSize;
	}

	/// <summary>
	/// Clips children to the span horizontally and to the panel's actual height.
	/// </summary>
	protected override Geometry GetLayoutClip(Size layoutSlotSize) =>
		new RectangleGeometry(new Rect(0, 0, Span(layoutSlotSize.Width), ActualHeight));

	/// <summary>
	/// A span that is NaN, infinite or not positive falls back to the offered width, and an
	/// infinite offer gives 0. With SpanWidth 0: offer 300 gives 300, an unbounded offer gives 0.
	/// With SpanWidth 180, every offer gives 180.
	/// </summary>
	private double Span(double fallback) {
		double span = SpanWidth;
		return double.IsNaN(span) || double.IsInfinity(span) || span <= 0
			? double.IsInfinity(fallback) ? 0 : fallback
			: span;
	}
}
