using System.Windows.Controls;
using BeamEC2.WPF.ViewModels;
using Splat;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for LoadCaseManagerview.xaml
/// </summary>
public partial class LoadCaseManagerView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LoadCaseManagerView class.
    /// </summary>
    public LoadCaseManagerView()
    {
        // Here the DataContext is assigned before InitializeComponent, so the XAML bindings
        // resolve against the view model as they are created.
        DataContext = Locator.Current.GetService<LoadCaseManagerViewModel>();
        InitializeComponent();
    }

    #endregion
}
