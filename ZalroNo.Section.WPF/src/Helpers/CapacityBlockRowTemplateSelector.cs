using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.Results;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// A <see cref="DataTemplateSelector"/> that picks between the resistance and design-check row
/// templates by the concrete type of each row, returning no template for anything else.
/// </summary>
public class CapacityBlockRowTemplateSelector : DataTemplateSelector
{
    public DataTemplate? ResistanceTemplate { get; set; }
    public DataTemplate? DesignCheckTemplate { get; set; }

    /// <summary>
    /// Type patterns also match subclasses. Any other item gets no template from this selector, and
    /// WPF then falls back to its default presentation.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container) =>
        item switch
        {
            ResistanceRowViewModel => ResistanceTemplate,
            DesignCheckRowViewModel => DesignCheckTemplate,
            _ => null,
        };
}
