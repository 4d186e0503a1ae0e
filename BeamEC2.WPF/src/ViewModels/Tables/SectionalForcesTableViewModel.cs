/*
 * Window view model for the sectional forces table. It exposes the model's design sections
 * unchanged through an ObservableAsPropertyHelper that tracks ModelService.DesignSections.
 * Services that are not supplied are looked up in the Splat locator.
 */
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Collections.Generic;

namespace BeamEC2.WPF.ViewModels.Tables;

public class SectionalForcesTableViewModel : WindowViewModelBase
{
    private readonly ObservableAsPropertyHelper<IReadOnlyList<ConcreteDesignSection>> _designSections;

    public SectionalForcesTableViewModel(IPreferencesService preferencesService, ModelService? modelService = null, SettingsService? settingsService = null) : base(preferencesService, "WindowPreferences.SectionalForcesTable.AlwaysOnTop")
    {
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;

        // The helper holds the latest emitted list, and DesignSections reads it. ToProperty raises
        // the change notification the table binds to.
        _designSections = ModelService.WhenAnyValue(x => x.DesignSections).ToProperty(this, nameof(DesignSections));
    }

    public ModelService ModelService { get; }
    public SettingsService SettingsService { get; }
    public IReadOnlyList<ConcreteDesignSection> DesignSections => _designSections.Value;
}
