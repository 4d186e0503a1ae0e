using System.Windows.Controls;
using BeamEC2.WPF.ViewModels;
using Splat;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for LoadCombinationManagerView.xaml
/// </summary>
public partial class LoadCombinationManagerView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LoadCombinationManagerView class.
    /// </summary>
    public LoadCombinationManagerView()
    {
        // The view model comes from the Splat locator; if it is not registered, GetService returns
        // null and the bindings stay empty.
        InitializeComponent();
        DataContext = Locator.Current.GetService<LoadCombinationManagerViewModel>();
    }

    #endregion
}
