using System.Windows.Controls;

namespace BeamEC2.WPF.Views.Dialogs;

/// <summary>
/// Interaction logic for MessageDialog.xaml
/// </summary>
public partial class MessageDialog : UserControl
{
    public MessageDialog()
    {
        // This dialog has no code-behind logic, and its content comes from the XAML and whatever
        // DataContext the host gives it.
        InitializeComponent();
    }
}
