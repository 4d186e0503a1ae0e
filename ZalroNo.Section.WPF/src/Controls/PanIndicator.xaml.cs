using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Indicator shown while panning the diagram.
/// </summary>
public partial class PanIndicator : UserControl
{
  /// <summary>
  /// The class adds no behaviour; the indicator is only its XAML.
  /// </summary>
  public PanIndicator() => InitializeComponent();
}
