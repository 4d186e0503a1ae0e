/*
 * Dialog window that creates its own AppInstalledViewModel as its binding data context.
 */
using System.Windows;
using BeamEC2.WPF.ViewModels;

namespace BeamEC2.WPF.Views;

public partial class AppInstalledWindow : Window
{
    public AppInstalledWindow()
    {
        InitializeComponent();
        DataContext = new AppInstalledViewModel();
    }
}
