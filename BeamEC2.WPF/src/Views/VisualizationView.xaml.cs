/*
 * Visualization control that creates a new VisualizationViewModel for each instance of the
 * control.
 */
using System.Windows.Controls;
using BeamEC2.WPF.ViewModels.Visualization;

namespace BeamEC2.WPF.Views;

public partial class VisualizationView : UserControl
{
    public VisualizationView()
    {
        InitializeComponent();
        DataContext = new VisualizationViewModel();
    }
}
