using System.Windows.Controls;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for LoadCaseView.xaml
/// </summary>
public partial class LoadCaseView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LoadCaseView class.
    /// </summary>
    public LoadCaseView()
    {
        // With no DataContext assigned, this view binds to whatever context its host passes down.
        InitializeComponent();
    }

    #endregion
}
