/*
 * Window view model for the ULS results table, built the same way as the SLS one. A change of
 * ModelService.DesignSections produces a fresh list of DesignSectionViewModel rows, one per
 * section, published via ToPropertyEx into the woven DesignSections property.
 */
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.ViewModels.Reinforcement;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels.Tables;

public class ULSResultsTableViewModel : WindowViewModelBase
{
    private readonly CrossSectionsViewModel _crossSectionsViewModel;

    public ULSResultsTableViewModel(
        IPreferencesService preferencesService,
        ModelService? modelService = null,
        SettingsService? settingsService = null,
        CrossSectionsViewModel? crossSectionsViewModel = null) : base(preferencesService, "WindowPreferences.ULSResultsTable.AlwaysOnTop")
    {
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        _crossSectionsViewModel = crossSectionsViewModel ?? Locator.Current.GetService<CrossSectionsViewModel>()!;

        // Each emission rebuilds all rows, so row wrappers are never reused. The cross section
        // passed to them is whatever _crossSectionsViewModel has selected when the list arrives.
        ModelService
            .WhenAnyValue(x => x.DesignSections)
            .Select(sections => sections.Select(x => new DesignSectionViewModel(x, _crossSectionsViewModel.SelectedCrossSection)).ToList())
            .ToPropertyEx(this, x => x.DesignSections);
    }

    public ModelService ModelService { get; }
    public SettingsService SettingsService { get; }

    [ObservableAsProperty]
    public IReadOnlyList<DesignSectionViewModel> DesignSections { get; }
}
