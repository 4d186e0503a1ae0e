using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Display-options strip shared by the section canvas (in the host
/// shell) and the Design window's Detailing tab. Persists per-view settings (area /
/// weight / cover) and the app-level <c>DisplayByRow</c> flag through
/// <see cref="IAppSettingsService"/>. Bidirectional via
/// <see cref="ViewSettingsBinder"/> so state changes from elsewhere refresh the
/// strip automatically.
/// </summary>
public sealed partial class ReinforcementDisplayOptionsViewModel : ReactiveObject, IDisposable
{
    /// <summary>Detaches the settings binding and switches the strip to per-row display.</summary>
    internal void StartWithRowsIndependently()
    {
        // Clearing first disposes the settings binding. The DisplayByRow change that follows then
        // stays local to this instance instead of going through the app settings.
        _subscriptions.Clear();
        DisplayByRow = true;
    }

    /// <summary>
    /// These four flags travel together. The apply, toSettings and inputs arguments below must each
    /// list every one, or a flag will not round-trip through the settings.
    /// </summary>
    [Reactive] private bool _showArea;
    [Reactive] private bool _showWeight;
    [Reactive] private bool _showCover;
    [Reactive] private bool _displayByRow;

    private readonly CompositeDisposable _subscriptions = [];

    public ReinforcementDisplayOptionsViewModel(IAppSettingsService appSettings)
    {
        // The binder subscription is the only item in _subscriptions. StartWithRowsIndependently
        // relies on this when it clears the set.
        _subscriptions.Add(
            ViewSettingsBinder.Bind(
                load: () => appSettings.ReinforcementView,
                apply: s =>
                {
                    ShowArea = s.ShowArea;
                    ShowWeight = s.ShowWeight;
                    ShowCover = s.ShowCover;
                    DisplayByRow = s.DisplayByRow;
                },
                capture: () => new ReinforcementViewSettings
                {
                    ShowArea = ShowArea,
                    ShowWeight = ShowWeight,
                    ShowCover = ShowCover,
                    DisplayByRow = DisplayByRow,
                },
                save: appSettings.SetReinforcementView,
                changes: this.WhenAnyValue(
                        x => x.ShowArea,
                        x => x.ShowWeight,
                        x => x.ShowCover,
                        x => x.DisplayByRow)
                    .Select(_ => System.Reactive.Unit.Default)));
    }

    public void Dispose() => _subscriptions.Dispose();
}
