/*
 * Window view model for the utilization table that only holds the EurocodeCodeChecker and
 * SettingsService for binding. It takes them from the arguments or, when those are null, from the
 * Splat locator, and sets up no reactive pipeline of its own.
 */
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using Splat;

namespace BeamEC2.WPF.ViewModels.Tables;

public class UtilizationTableViewModel : WindowViewModelBase
{
    public UtilizationTableViewModel(IPreferencesService preferencesService, EurocodeCodeChecker? eurocodeCodeChecker = null, SettingsService? settingsService = null) : base(preferencesService, "WindowPreferences.UtilizationTable.AlwaysOnTop")
    {
        EurocodeCodeChecker = eurocodeCodeChecker ?? Locator.Current.GetService<EurocodeCodeChecker>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
    }

    public EurocodeCodeChecker EurocodeCodeChecker { get; }
    public SettingsService SettingsService { get; }
}
