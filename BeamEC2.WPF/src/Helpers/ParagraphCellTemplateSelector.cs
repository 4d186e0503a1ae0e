/*
 * Picks a cell template for design-check rows by their paragraph string. For each known paragraph
 * it looks up a named resource from the container, and it falls back to DefaultCellTemplate for
 * other paragraphs and for items that are not design checks.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels.Results;

namespace BeamEC2.WPF.Helpers; 

public class ParagraphCellTemplateSelector : DataTemplateSelector {
  public DataTemplate? DefaultCellTemplate { get; set; }

  public override DataTemplate? SelectTemplate(object item, DependencyObject container) {
    if (item is DesignCheckViewModel paragraph) {
      // Matching is exact on the whole string, so "7.3" does not catch "7.3.2". FindResource
      // throws if the key is not found, and the cast fails if the container is not a
      // FrameworkElement.
      return paragraph.DesignCheck.Paragraph switch {
        "5.6.3(2)" => (DataTemplate)((FrameworkElement)container).FindResource("CompressiveZone563")!,
        "5.9(3)" => (DataTemplate)((FrameworkElement)container).FindResource("LateralInstability59")!,
        "7.2(2)" => (DataTemplate)((FrameworkElement)container).FindResource("ConcreteStress722")!,
        "7.3.2" => (DataTemplate)((FrameworkElement)container).FindResource("MinimumReinforcement732")!,
        "7.3" => (DataTemplate)((FrameworkElement)container).FindResource("CrackWidth73")!,
        "7.4.1(4)" => (DataTemplate)((FrameworkElement)container).FindResource("Deflections7414")!,
        "7.4.1(5)" => (DataTemplate)((FrameworkElement)container).FindResource("Deflections7415")!,
        "9.2.2(5)" => (DataTemplate)((FrameworkElement)container).FindResource("MinimumShearReinforcement922")!,
        _ => DefaultCellTemplate
      };
    }

    return DefaultCellTemplate;
  }
}
