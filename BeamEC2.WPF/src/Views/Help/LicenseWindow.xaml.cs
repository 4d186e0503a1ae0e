using System.Diagnostics;
using System.Reactive;
using System.Windows;
using System.Windows.Navigation;
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels.Help;
using Splat;

namespace BeamEC2.WPF.Views.Help;

/// <summary>
/// Interaction logic for LicenseWindow.xaml
/// </summary>
public partial class LicenseWindow : Window
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the LicenseWindow class.
    /// </summary>
    public LicenseWindow()
    {
        InitializeComponent();
        // Unlike the other views, this view model is created directly rather than resolved through
        // the locator.
        DataContext = new LicenseViewModel();
        Locator.Current.GetService<ITelemetryService>()?.TrackPageView("LicenseWindow");
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Handles the Close button click event to close the LicenseWindow.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event data for the routed event.</param>
    private void Close_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    ///   Handles the Remove License button click event by switching the window to the
    ///   confirmation view, where the destructive action requires an explicit second click.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event data for the routed event.</param>
    private void Remove_OnClick(object sender, RoutedEventArgs e)
    {
        // Removal never runs from this click; it only reveals the confirmation panel.
        ShowConfirmRemove(true);
    }

    /// <summary>
    ///   Handles the Keep License button click event by returning to the normal actions view.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event data for the routed event.</param>
    private void KeepLicense_OnClick(object sender, RoutedEventArgs e)
    {
        ShowConfirmRemove(false);
    }

    /// <summary>
    ///   Handles the confirmation button click event, executes the removal once the user has
    ///   explicitly confirmed, returning to the normal actions view afterwards.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event data for the routed event.</param>
    private void ConfirmRemove_OnClick(object sender, RoutedEventArgs e)
    {
        // The panels are switched back before the command runs, so the normal actions show even
        // while removal is in progress. Subscribe is needed because the returned observable only
        // starts the command once it is subscribed.
        ShowConfirmRemove(false);
        ((LicenseViewModel)DataContext).RemoveCommand.Execute(Unit.Default).Subscribe();
    }

    /// <summary>
    ///   Switches the window between the normal actions view and the in-window removal
    ///   confirmation view.
    /// </summary>
    /// <param name="confirming">
    ///   <see langword="true"/> to show the confirmation view; <see langword="false"/> to show the
    ///   normal actions view.
    /// </param>
    private void ShowConfirmRemove(bool confirming)
    {
        // The two panels are always set to opposite visibilities, so exactly one of them is shown
        // at a time.
        ConfirmRemove.Visibility = confirming ? Visibility.Visible : Visibility.Collapsed;
        Actions.Visibility = confirming ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    ///   Handles navigation requests for hyperlinks by launching the URI in the default browser.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The navigation event data containing the target URI.</param>
    private void OnNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute is required on .NET Core and later to open a URL with the default
        // browser; without it Process.Start tries to run the URL as an executable.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    #endregion
}
