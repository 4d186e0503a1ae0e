/*
 * Window view model for the SLS results table. Each time ModelService.DesignSections changes,
 * every section is wrapped in a new DesignSectionViewModel, and the resulting list is published
 * through the Fody-woven DesignSections property. Services that are not supplied are resolved from
 * the Splat locator.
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

public class SLSResultsTableViewModel : WindowViewModelBase
{
    private readonly CrossSectionsViewModel _crossSectionsViewModel;

    public SLSResultsTableViewModel(
        IPreferencesService preferencesService,
        ModelService? modelService = null,
        SettingsService? settingsService = null,
        CrossSectionsViewModel? crossSectionsViewModel = null) : base(preferencesService, "WindowPreferences.SLSResultsTable.AlwaysOnTop")
    {
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        _crossSectionsViewModel = crossSectionsViewModel ?? Locator.Current.GetService<CrossSectionsViewModel>()!;

        // SelectedCrossSection is read only when the list is rebuilt, so all rows share the cross
        // section selected at that moment. The emitted list must be non-null because Select
        // enumerates it.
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
