using System.Windows.Controls;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for LoadCombinationView.xaml
/// </summary>
public partial class LoadCombinationView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LoadCombinationView class.
    /// </summary>
    public LoadCombinationView()
    {
        // No DataContext is set here, so bindings use the context inherited from the parent
        // element.
        InitializeComponent();
    }

    #endregion
}
