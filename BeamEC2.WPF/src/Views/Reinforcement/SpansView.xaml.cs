using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BeamEC2.WPF.ViewModels.Reinforcement;
using ReactiveUI;
using Splat;

namespace BeamEC2.WPF.Views.Reinforcement;

/// <summary>
/// Interaction logic for SpansView.xaml
/// </summary>
public partial class SpansView : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the SpansView class.
    /// </summary>
    public SpansView()
    {
        InitializeComponent();
        DataContext = Locator.Current.GetService<SpansViewModel>();
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Cycles to the next support kind whenever the user
    ///   double-clicks the ComboBox, regardless of whether the
    ///   selection would change.
    /// </summary>
    private void SupportType_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The DataContext of each combo box is its own row's SupportViewModel, not the view's
        // SpansViewModel.
        if (sender is ComboBox cb &&
            cb.DataContext is SupportViewModel vm)
        {
            // Close the dropdown immediately — the second click
            // of a double-click would otherwise open it.
            cb.IsDropDownOpen = false;

            // Cycle to the next kind regardless of whether
            // the selection currently changes.
            vm.CycleToNextSupportType();

            // Handled suppresses the ComboBox's default double-click behaviour after cycling.
            e.Handled = true;
        }
    }

    private void AddMultipleSpansPopup_Opened(object sender, EventArgs e)
    {
        // Defer keyboard focus until after the popup has finished laying out and
        // displaying, otherwise Focus() can run before the popup window has
        // activated and the keyboard focus is lost.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Select all so the user's typing replaces the current count.
            multipleSpansTextBox.Focus();
            multipleSpansTextBox.SelectAll();
        }), System.Windows.Threading.DispatcherPriority.Input);
    }

    private void MultipleSpansTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && DataContext is SpansViewModel spansViewModel)
        {
            // Subscribe starts the command; Handled stops Enter from also reaching the text box or
            // popup.
            spansViewModel.ConfirmAddMultipleSpansCommand.Execute(Unit.Default).Subscribe();
            e.Handled = true;
        }
    }

    #endregion
}
