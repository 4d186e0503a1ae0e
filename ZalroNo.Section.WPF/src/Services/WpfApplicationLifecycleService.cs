/*
 * Quits the current WPF application, and answers a restart confirmation by asking the main
 * window's view model, got from the factory only when asked.
 */
using ZalroNo.Desktop;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Quits the running WPF application.
/// </summary>
public class WpfApplicationLifecycleService(Func<MainWindowViewModel> shell) : IApplicationLifecycleService, IRestartConfirmation
{
    public void Shutdown() => System.Windows.Application.Current.Shutdown();

    public Task<bool> ConfirmRestartAsync() => shell().LeaveForUpdateRestartAsync();
}
