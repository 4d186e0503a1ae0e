using System.Windows.Controls;
using BeamEC2.WPF.ViewModels;
using Splat;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for AutoLoadCombineView.xaml
/// </summary>
public partial class AutoLoadCombineView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the AutoLoadCombineView class.
    /// </summary>
    public AutoLoadCombineView()
    {
        // InitializeComponent runs before the DataContext is set, so bindings first evaluate with
        // no context and resolve once the view model is assigned.
        InitializeComponent();
        DataContext = Locator.Current.GetService<AutoLoadCombineViewModel>();
    }

    #endregion
}
