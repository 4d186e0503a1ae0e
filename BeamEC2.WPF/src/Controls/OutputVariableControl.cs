using System.Windows.Controls;

namespace BeamEC2.WPF.Controls
{
    /// <summary>
    /// Interaction logic for OutputVariableControl.xaml
    /// </summary>
    public partial class OutputVariableControl : DataGrid
    {
        /// <summary>
        /// All setup comes from OutputVariableControl.xaml.
        /// </summary>
        public OutputVariableControl()
        {
            InitializeComponent();
        }
    }
}
