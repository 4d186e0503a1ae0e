/*
 * Code-behind for a feedback success view that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Dialogs;

public partial class FeedbackSuccessContent : UserControl
{
    public FeedbackSuccessContent()
    {
        InitializeComponent();
    }
}
