using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// A <see cref="DataTemplateSelector"/> that picks <see cref="DropdownTemplate"/> for items
/// inside a ComboBox's popup and <see cref="SelectedTemplate"/> for the collapsed
/// current-value display.
/// </summary>
public class ComboBoxDropdownTemplateSelector : DataTemplateSelector
{
	/// <summary>
	/// null! only silences the nullable warning. A template not set in XAML is returned as null.
	/// </summary>
	public DataTemplate DropdownTemplate { get; set; } = null!;
	public DataTemplate SelectedTemplate { get; set; } = null!;

	public override DataTemplate? SelectTemplate(object item, DependencyObject container)
	{
		if (container is ComboBoxItem)
		{
			return DropdownTemplate;
		}

		//An element inside a ComboBoxItem's template (e.g. its ContentPresenter) is in the
		//dropdown too.
		if (container is FrameworkElement element && element.TemplatedParent is ComboBoxItem)
		{
			return DropdownTemplate;
		}

		// Anything not inside a ComboBoxItem, such as the collapsed selection box, gets
		// SelectedTemplate.
		return SelectedTemplate;
	}
}
