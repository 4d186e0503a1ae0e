/*
 * Loads its markup and passes its click handling, with sender and arguments unchanged, to
 * AwaitedInputLink.OnAwaitedInputClick.
 */
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class WaitingChecks : UserControl
{
    public WaitingChecks()
    {
        InitializeComponent();
    }

    private void OnAwaitedInputClick(object sender, System.Windows.RoutedEventArgs e) =>
        AwaitedInputLink.OnAwaitedInputClick(sender, e);
}
