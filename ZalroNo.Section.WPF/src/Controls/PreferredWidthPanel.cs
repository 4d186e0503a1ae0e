using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// One child whose desired width is explicitly given, not asked of it.
///
/// This panel measures its child at PreferredWidth, capped at what is offered, and arranges it at
/// that width, so content that scales to its container does not report the width it was last
/// laid out at.
/// </summary>
public class PreferredWidthPanel : Panel
{
  public static readonly DependencyProperty PreferredWidthProperty =
    DependencyProperty.Register(
        nameof(PreferredWidth),
        typeof(double),
        typeof(PreferredWidthPanel),
        new FrameworkPropertyMetadata(
          double.PositiveInfinity,
          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

  public double PreferredWidth
  {
    get => (double)GetValue(PreferredWidthProperty);
    set => SetValue(PreferredWidthProperty, value);
  }

  public static readonly DependencyProperty ContentAlignmentProperty =
    DependencyProperty.Register(
        nameof(ContentAlignment),
        typeof(HorizontalAlignment),
        typeof(PreferredWidthPanel),
        new FrameworkPropertyMetadata(
          HorizontalAlignment.Center,
          FrameworkPropertyMetadataOptions.AffectsArrange));

  /// <summary>
  /// Horizontal alignment of the child within this panel: Center centres it, any other value
  /// places it at the left edge.
  /// </summary>
  public HorizontalAlignment ContentAlignment
  {
    get => (HorizontalAlignment)GetValue(ContentAlignmentProperty);
    set => SetValue(ContentAlignmentProperty, value);
  }

  public static readonly DependencyProperty ContentGivesWayInsideProperty =
    DependencyProperty.Register(
        nameof(ContentGivesWayInside),
        typeof(bool),
        typeof(PreferredWidthPanel),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

  /// <summary>
  /// When the child's desired width is smaller than a finite PreferredWidth, the panel reports
  /// PreferredWidth as its own desired width while <c>WidthProbe.IsPreference</c> is set.
  /// </summary>
  public bool ContentGivesWayInside
  {
    get => (bool)GetValue(ContentGivesWayInsideProperty);
    set => SetValue(ContentGivesWayInsideProperty, value);
  }

  protected override Size MeasureOverride(Size availableSize)
  {
    // The child is offered the smaller of the two widths: offered 800 with PreferredWidth 600
    // measures at 600, and offered 400 measures at 400. The default of infinity passes the offered
    // width through.
    var offered = new Size(Math.Min(availableSize.Width, PreferredWidth), availableSize.Height);
    var desired = new Size(0, 0);
    foreach (UIElement child in InternalChildren)
    {
      child.Measure(offered);
      // Several children are stacked; the desired size is the largest width and height among them.
      desired.Width = Math.Max(desired.Width, child.DesiredSize.Width);
      desired.Height = Math.Max(desired.Height, child.DesiredSize.Height);
    }

    // Only a finite PreferredWidth is applied, and it can make the desired width larger than the
    // width offered.
    if (WidthProbe.IsPreference && ContentGivesWayInside && !double.IsInfinity(PreferredWidth))
      desired.Width = Math.Max(desired.Width, PreferredWidth);
    return desired;
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    // With finalSize 1000 and PreferredWidth 600, the child gets 600 at x 200 when centred, or at
    // x 0 otherwise.
    var width = Math.Min(finalSize.Width, PreferredWidth);
    var x = ContentAlignment == HorizontalAlignment.Center
      ? Math.Max(0, (finalSize.Width - width) / 2)
      : 0;
    foreach (UIElement child in InternalChildren)
      child.Arrange(new Rect(x, 0, width, finalSize.Height));
    // The panel takes the whole final size, though the child covers only its width.
    return finalSize;
  }
}
