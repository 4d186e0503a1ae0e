/*
 * Chooses a data template for a load view model by the LoadCoordinates value it carries, one
 * template for each of the four coordinate modes. A null item or an unmatched mode falls back to
 * the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.WPF.ViewModels.Loads;

namespace BeamEC2.WPF.Controls
{
    public class LoadCoordinateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LocalAbsoluteTemplate { get; set; } = null!;
        public DataTemplate LocalRelativeTemplate { get; set; } = null!;
        public DataTemplate GlobalAbsoluteTemplate { get; set; } = null!;
        public DataTemplate GlobalRelativeTemplate { get; set; } = null!;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is null)
                return base.SelectTemplate(item, container);

            // Every non-null item must implement ILoadViewModel; any other type throws
            // InvalidCastException. A template property left unset returns null.
            var vm = (ILoadViewModel)item;

            return vm.LoadCoordinates switch
            {
                LoadCoordinates.LocalAbsolute => LocalAbsoluteTemplate,
                LoadCoordinates.LocalRelative => LocalRelativeTemplate,
                LoadCoordinates.GlobalAbsolute => GlobalAbsoluteTemplate,
                LoadCoordinates.GlobalRelative => GlobalRelativeTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
}
