/*
 * Code-behind for the progress indicator user control; it only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace BeamEC2.WPF.Controls
{
    /// <summary>
    /// Interaction logic for CalculationProgressIndicator.xaml
    /// </summary>
    public partial class CalculationProgressIndicator : UserControl
    {
        public CalculationProgressIndicator()
        {
            InitializeComponent();
        }
    }

}
