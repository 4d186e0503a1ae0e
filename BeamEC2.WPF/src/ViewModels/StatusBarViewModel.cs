/*
 * Exposes read-only status-bar data: the application version, the active unit strings and whether
 * an update has been installed. Missing dependencies are resolved from the Splat locator. The tips
 * banner view model is passed through for the view to bind to.
 */
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace BeamEC2.WPF.ViewModels
{
    public class StatusBarViewModel : ViewModelBase
    {
        private readonly SettingsService _settingsService;
        private readonly UpdateApplicationService _updateService;
        private readonly ObservableAsPropertyHelper<bool> _isUpdateInstalled;

        public StatusBarViewModel(SettingsService? settingsService = null,
            UpdateApplicationService? updateService = null,
            TipsBannerViewModel? tipsViewModel = null) : base("")
        {
            _settingsService = settingsService ?? Splat.Locator.Current.GetService<SettingsService>();
            _updateService = updateService ?? Splat.Locator.Current.GetService<UpdateApplicationService>();
            TipsViewModel = tipsViewModel ?? Splat.Locator.Current.GetService<TipsBannerViewModel>();
            Version = VersionHelper.GetCurrentVersion().ToString(3);

            // Reflects the latest value emitted by UpdateCommand and stays false until the command
            // produces a result.
            _isUpdateInstalled = _updateService.UpdateCommand.ToProperty(
                this,
                x => x.IsUpdateInstalled,
                initialValue: false);
        }

        public bool IsUpdateInstalled => _isUpdateInstalled.Value;

        public string Version { get; }

        /// <summary>
        /// This and the other unit properties read from the settings service on every get. This
        /// class raises no change notification for them, so a binding only sees a new unit string
        /// when it re-reads the property.
        /// </summary>
        public string LengthUnit => _settingsService.LengthUnitString;

        public string AreaUnit => _settingsService.AreaUnitString;

        public string ForceUnit => _settingsService.ForceUnitString;

        public string PressureUnit => _settingsService.PressureUnitString;

        public string MomentUnit => _settingsService.MomentUnitString;

        public TipsBannerViewModel TipsViewModel { get; }
    }
}
