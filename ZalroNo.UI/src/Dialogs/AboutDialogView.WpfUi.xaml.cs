using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace ZalroNo.UI.Dialogs;

/// <summary>
/// Code-behind launches the user's default browser when a Hyperlink is
/// activated and forwards the Acknowledgements link to the ViewModel callback.
/// Data lives in <see cref="AboutDialogViewModel"/>.
/// </summary>
public partial class AboutDialogView : UserControl
{
    public AboutDialogView(AboutDialogViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Hide the Acknowledgements line entirely when no callback is supplied.
        AcknowledgementsLine.Visibility = viewModel.OnAcknowledgementsClicked is null
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute is needed so the URL opens through the default browser rather than being
        // run as an executable.
        Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
        {
            UseShellExecute = true,
        });
        // Marking the event handled stops the Hyperlink from also trying its own navigation.
        e.Handled = true;
    }

    /// <summary>
    /// Forwards the inline Acknowledgements link click to the
    /// ViewModel-supplied callback.
    /// </summary>
    private void Acknowledgements_Click(object sender, RoutedEventArgs e)
    {
        ((AboutDialogViewModel)DataContext).OnAcknowledgementsClicked?.Invoke();
    }
}
