using System.Windows.Controls;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for EnvelopeCombinationView.xaml
/// </summary>
public partial class EnvelopeCombinationView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the EnvelopeCombinationView class.
    /// </summary>
    public EnvelopeCombinationView()
    {
        // No DataContext is set here, so bindings use the context inherited from the parent
        // element.
        InitializeComponent();
    }

    #endregion
}
