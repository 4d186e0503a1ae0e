/*
 * Content control that adds two dependency properties: a DataGrid slot and a collection of
 * buttons.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace BeamEC2.WPF.Controls
{
    // http://stackoverflow.com/questions/7335950/wpf-usercontrol-content-property
    // ^ confusing, but this is what we found that worked, it is kinda stupid but fine !
    public class DraveVanDataGrid : ContentControl
    {
        /// <summary>
        /// Typed as object, so any element, not only a DataGrid, can be placed in this slot.
        /// </summary>
        public static readonly DependencyProperty DataGridProperty =
            DependencyProperty.Register("DataGrid", typeof(object), typeof(DraveVanDataGrid), new PropertyMetadata(null));

        public object DataGrid
        {
            get => GetValue(DataGridProperty);
            set => SetValue(DataGridProperty, value);
        }

        public static readonly DependencyProperty DataGridButtonsProperty =
            DependencyProperty.Register("DataGridButtons", typeof(Collection<object>), typeof(DraveVanDataGrid), new PropertyMetadata(null));

        public Collection<object> DataGridButtons
        {
            get => (Collection<object>)GetValue(DataGridButtonsProperty);
            set => SetValue(DataGridButtonsProperty, value);
        }

        /// <summary>
        /// A fresh collection per instance, because the registered default is null; markup can then
        /// add buttons to it without creating the collection itself.
        /// </summary>
        public DraveVanDataGrid() => DataGridButtons = new Collection<object>();
    }
}
