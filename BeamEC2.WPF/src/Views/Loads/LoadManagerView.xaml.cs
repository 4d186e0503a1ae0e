using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeamEC2.WPF.Views.Loads;

/// <summary>
/// Interaction logic for LoadManagerview.xaml
/// </summary>
public partial class LoadManagerView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LoadManagerView class.
    /// </summary>
    public LoadManagerView()
    {
        InitializeComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Enter is handled before the grid's own handling, so focus moves down rather than being
    /// processed by the grid itself.
    /// </summary>
    private void dg_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Move focus down to the next row when Enter is pressed
        if (e.OriginalSource is UIElement target)
        {
            if (e.Key == Key.Enter)
            {
                // Marking the key handled stops the grid from also acting on Enter.
                e.Handled = true;
                target.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
        }
    }

    #endregion
}
