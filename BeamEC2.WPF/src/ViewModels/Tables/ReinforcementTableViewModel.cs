/*
 * Window view model for the reinforcement table that mirrors ModelService.DesignSections as a
 * read-only property, so the bound table follows each replacement of that list. Services passed in
 * are used as given; when they are omitted, they come from the Splat locator.
 */
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Collections.Generic;

namespace BeamEC2.WPF.ViewModels.Tables;

public class ReinforcementTableViewModel : WindowViewModelBase
{
    private readonly ObservableAsPropertyHelper<IReadOnlyList<ConcreteDesignSection>> _designSections;

    public ReinforcementTableViewModel(IPreferencesService preferencesService, ModelService? concreteDesignService = null, SettingsService? settingsService = null) : base(preferencesService, "WindowPreferences.ReinforcementTable.AlwaysOnTop")
    {
        ModelService = concreteDesignService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;

        // WhenAnyValue emits the current list at once, so DesignSections is filled before the
        // constructor returns.
        _designSections = ModelService.WhenAnyValue(x => x.DesignSections).ToProperty(this, nameof(DesignSections));
    }

    public ModelService ModelService { get; }
    public SettingsService SettingsService { get; }
    public IReadOnlyList<ConcreteDesignSection> DesignSections => _designSections.Value;
}
