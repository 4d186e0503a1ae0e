/*
 * Chooses a row's DataTemplate from the Kind of an IDesignForceRow. Each template is a settable
 * property, usually filled in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.LoadCases;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Selects the template for a design-force grid row by its <see cref="DesignForceRowKind"/>.
/// </summary>
public class DesignForceRowTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Any template left unset makes SelectTemplate return null for that kind.
    /// </summary>
    public DataTemplate? ManualTemplate { get; set; }
    public DataTemplate? EquationTemplate { get; set; }
    public DataTemplate? MergedLeafTemplate { get; set; }
    public DataTemplate? EnvelopeTemplate { get; set; }
    public DataTemplate? SubCombinationTemplate { get; set; }
    public DataTemplate? OtherSubCombinationsTemplate { get; set; }

    /// <summary>
    /// Items that are not IDesignForceRow get null. A Kind value not listed throws
    /// SwitchExpressionException, because the switch has no default arm.
    /// </summary>
    public override DataTemplate? SelectTemplate(object? item, DependencyObject container) =>
        item is IDesignForceRow row
            ? row.Kind switch
            {
                DesignForceRowKind.ManualGroup => ManualTemplate,
                DesignForceRowKind.EquationLeaf => EquationTemplate,
                DesignForceRowKind.MergedLeaf => MergedLeafTemplate,
                DesignForceRowKind.Envelope => EnvelopeTemplate,
                DesignForceRowKind.Combination => SubCombinationTemplate,
                DesignForceRowKind.OtherSubCombinations => OtherSubCombinationsTemplate
            }
            : null;
}
