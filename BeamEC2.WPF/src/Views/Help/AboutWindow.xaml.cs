using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels.Help;
using Splat;

namespace BeamEC2.WPF.Views.Help;

/// <summary>
/// Interaction logic for AboutWindow.xaml
/// </summary>
public partial class AboutWindow : Window
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the AboutWindow class.
    /// </summary>
    public AboutWindow()
    {
        // Telemetry is optional: if no service is registered the page view is skipped through the
        // null-conditional call.
        var telemetryService = Locator.Current.GetService<ITelemetryService>();
        InitializeComponent();
        DataContext = Locator.Current.GetService<AboutViewModel>();
        telemetryService?.TrackPageView("AboutWindow");
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Handles the Close button click event to close the AboutWindow.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event data for the routed event.</param>
    private void Close_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Handles navigation requests for hyperlinks by launching the URI in the default browser.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The navigation event data containing the target URI.</param>
    private void OnNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute is required on .NET Core and later to open a URL with the default
        // browser; without it Process.Start tries to run the URL as an executable.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        // Handled stops the window from trying to navigate to the link itself.
        e.Handled = true;
    }

    #endregion
}
