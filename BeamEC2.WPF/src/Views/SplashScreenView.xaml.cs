/*
 * Splash window with its own view model and a DodgerBlue background at alpha 224 of 255, so it is
 * slightly see-through. ShowStatus writes text into the view model's Status.
 */
using System.Windows;
using System.Windows.Media;
using BeamEC2.WPF.ViewModels;

namespace BeamEC2.WPF.Views;

public partial class SplashScreenView : Window
{
    public SplashScreenView()
    {
        InitializeComponent();
        DataContext = new SplashScreenViewModel();
        Background = new SolidColorBrush(Color.FromArgb(224, Brushes.DodgerBlue.Color.R, Brushes.DodgerBlue.Color.G, Brushes.DodgerBlue.Color.B));
    }

    public void ShowStatus(string status)
    {
        ((SplashScreenViewModel)DataContext).Status = status;
    }
}
