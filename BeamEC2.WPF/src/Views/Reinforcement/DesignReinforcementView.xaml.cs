using System.Windows.Controls;
using BeamEC2.WPF.ViewModels.Reinforcement;
using Splat;

namespace BeamEC2.WPF.Views.Reinforcement;

/// <summary>
/// Interaction logic for DesignReinforcementView.xaml
/// </summary>
public partial class DesignReinforcementView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the DesignReinforcementView class.
    /// </summary>
    public DesignReinforcementView()
    {
        // The view model is resolved from the locator after the XAML has loaded; if it is not
        // registered the view shows without data.
        InitializeComponent();
        DataContext = Locator.Current.GetService<DesignReinforcementViewModel>();
    }

    #endregion
}
