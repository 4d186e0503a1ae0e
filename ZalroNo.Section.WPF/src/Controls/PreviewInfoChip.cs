using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Markup;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Small info chip on the preview viewport, carrying the stage text, the neutral axis and the
/// design capacities (N_Rd / M_Rd) for its template, and an inline-math caption.
/// </summary>
public sealed class PreviewInfoChip : ContentControl
{
  /// <summary>
  /// All display values are preformatted strings, empty by default. This control only carries them
  /// to its template.
  /// </summary>
  public static readonly DependencyProperty StageTextProperty =
    DependencyProperty.Register(
        nameof(StageText), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty NeutralAxisSubscriptProperty =
    DependencyProperty.Register(
        nameof(NeutralAxisSubscript), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty NeutralAxisDepthProperty =
    DependencyProperty.Register(
        nameof(NeutralAxisDepth), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  /// <summary>
  /// Unit of the neutral-axis depth, shown beside the value.
  /// </summary>
  public static readonly DependencyProperty NeutralAxisUnitProperty =
    DependencyProperty.Register(
        nameof(NeutralAxisUnit), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty CapacityNRdProperty =
    DependencyProperty.Register(
        nameof(CapacityNRd), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty CapacityMRdxProperty =
    DependencyProperty.Register(
        nameof(CapacityMRdx), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty CapacityMRdyProperty =
    DependencyProperty.Register(
        nameof(CapacityMRdy), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  /// <summary>
  /// Subscripts are kept apart from the values so the template can set each symbol's subscript on
  /// its own.
  /// </summary>
  public static readonly DependencyProperty CapacityMRdxSubscriptProperty =
    DependencyProperty.Register(
        nameof(CapacityMRdxSubscript), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty CapacityMRdySubscriptProperty =
    DependencyProperty.Register(
        nameof(CapacityMRdySubscript), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(string.Empty));

  /// <summary>
  /// Whether the capacity rows are shown; off by default.
  /// </summary>
  public static readonly DependencyProperty ShowCapacityForcesProperty =
    DependencyProperty.Register(
        nameof(ShowCapacityForces), typeof(bool), typeof(PreviewInfoChip),
        new PropertyMetadata(false));

  public static readonly DependencyProperty CaptionProperty =
    DependencyProperty.Register(
        nameof(Caption), typeof(string), typeof(PreviewInfoChip),
        new PropertyMetadata(default(string), (o, _) => ((PreviewInfoChip)o).ApplyCaption()));

  static PreviewInfoChip()
  {
    // Neither focusable nor a tab stop, so keyboard focus passes over the chip.
    FocusableProperty.OverrideMetadata(typeof(PreviewInfoChip), new FrameworkPropertyMetadata(false));
    IsTabStopProperty.OverrideMetadata(typeof(PreviewInfoChip), new FrameworkPropertyMetadata(false));
  }

  public string StageText
  {
    get => (string)GetValue(StageTextProperty);
    set => SetValue(StageTextProperty, value);
  }

  /// <summary>LaTeX subscript fragment for the neutral-axis symbol, e.g. "\mathrm{y0}".</summary>
  public string NeutralAxisSubscript
  {
    get => (string)GetValue(NeutralAxisSubscriptProperty);
    set => SetValue(NeutralAxisSubscriptProperty, value);
  }

  /// <summary>Depth of the neutral axis on the cross-section, as a localised number in the section unit.</summary>
  public string NeutralAxisDepth
  {
    get => (string)GetValue(NeutralAxisDepthProperty);
    set => SetValue(NeutralAxisDepthProperty, value);
  }

  public string NeutralAxisUnit
  {
    get => (string)GetValue(NeutralAxisUnitProperty);
    set => SetValue(NeutralAxisUnitProperty, value);
  }

  public string CapacityNRd
  {
    get => (string)GetValue(CapacityNRdProperty);
    set => SetValue(CapacityNRdProperty, value);
  }

  public string CapacityMRdx
  {
    get => (string)GetValue(CapacityMRdxProperty);
    set => SetValue(CapacityMRdxProperty, value);
  }

  public string CapacityMRdy
  {
    get => (string)GetValue(CapacityMRdyProperty);
    set => SetValue(CapacityMRdyProperty, value);
  }

  public string CapacityMRdxSubscript
  {
    get => (string)GetValue(CapacityMRdxSubscriptProperty);
    set => SetValue(CapacityMRdxSubscriptProperty, value);
  }

  public string CapacityMRdySubscript
  {
    get => (string)GetValue(CapacityMRdySubscriptProperty);
    set => SetValue(CapacityMRdySubscriptProperty, value);
  }

  public bool ShowCapacityForces
  {
    get => (bool)GetValue(ShowCapacityForcesProperty);
    set => SetValue(ShowCapacityForcesProperty, value);
  }

  /// <summary>
  /// Inline-math caption, shown in the template's PART_Caption TextBlock through
  /// <see cref="InlineMath.SetText"/>; the TextBlock is collapsed while the caption is empty.
  /// </summary>
  public string Caption
  {
    get => (string)GetValue(CaptionProperty);
    set => SetValue(CaptionProperty, value);
  }

  /// <summary>
  /// Null until a template is applied, and it stays null when the template has no TextBlock named
  /// PART_Caption.
  /// </summary>
  private TextBlock _captionTextBlock;

  /// <summary>Caches the PART_Caption target so ApplyCaption is self-contained.</summary>
  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    // A new template replaces the cached target. The current Caption is applied at once, since
    // changes made earlier found no target.
    _captionTextBlock = GetTemplateChild("PART_Caption") as TextBlock;
    ApplyCaption();
  }

  /// <summary>Applies the Caption math and visibility onto the cached PART_Caption target;
  /// does nothing before the template has been applied.</summary>
  private void ApplyCaption()
  {
    if (_captionTextBlock is null) return;
    // The caption goes to InlineMath exactly as set, null included.
    InlineMath.SetText(_captionTextBlock, Caption);
    _captionTextBlock.Visibility = string.IsNullOrEmpty(Caption)
        ? Visibility.Collapsed
        : Visibility.Visible;
  }
}
