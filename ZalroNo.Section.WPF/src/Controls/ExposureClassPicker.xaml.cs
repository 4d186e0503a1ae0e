using System.Windows.Controls;
using System.Windows.Data;
using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Exposure-class picker: one combobox over the exposure classes, grouped by
/// each entry's Category property.
/// </summary>
public partial class ExposureClassPicker : ComboBox
{
    public ExposureClassPicker()
    {
        InitializeComponent();
        var view = new CollectionViewSource { Source = ExposureClassCopy.Items };
        // Category is looked up by name at run time, so it must match the property on the entries.
        view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        ItemsSource = view.View;
    }
}
