/*
 * Builds the design-check lists shown for the currently selected design section and keeps that
 * selection in place when the checker's set of design sections is replaced. Any constructor
 * argument left null is resolved from the Splat service locator instead. Three pipelines watch
 * SelectedDesignSection and turn its ULS, SLS and detailing checks into DesignCheckViewModel
 * lists. A fourth pipeline fires when EurocodeDesignSections changes and reselects the first
 * section at or beyond the last selected rounded X position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using UnitsNet;

using BeamEC2;
using BeamEC2.Model.Service;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Utilities;
using BeamEC2.WPF.ViewModels.Results;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.WPF.Services;

 namespace BeamEC2.WPF.ViewModels
{
    public class SectionManagerViewModel: WindowViewModelBase
    {
        public SectionManagerViewModel(IPreferencesService preferencesService, ModelService? modelService = null, CrossSectionsViewModel? crossSectionsViewModel = null, ConcreteDesignService? concreteDesignService = null, EurocodeCodeChecker? eurocodeCodeChecker = null, CalculationSettingsViewModel? calculationSettingsViewModel = null, DesignCheckInspectionService? designCheckInspectionService = null)
            : base(preferencesService, "WindowPreferences.SectionManager.AlwaysOnTop")
        {    
            ModelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();
            CrossSectionsViewModel = crossSectionsViewModel ?? Splat.Locator.Current.GetService<CrossSectionsViewModel>();
            ConcreteDesignService  = concreteDesignService ?? Splat.Locator.Current.GetService<ConcreteDesignService>();
            EurocodeCodeChecker = eurocodeCodeChecker ?? Splat.Locator.Current.GetService<EurocodeCodeChecker>();
            CalculationSettingsViewModel = calculationSettingsViewModel ?? Splat.Locator.Current.GetService<CalculationSettingsViewModel>();
            DesignCheckInspectionService inspectionService = designCheckInspectionService ?? Splat.Locator.Current.GetService<DesignCheckInspectionService>();

            // A null selection is filtered out, so clearing SelectedDesignSection leaves the
            // previous lists in place rather than emptying them; before any selection the list is
            // the empty initial value. Each wrapper gets a lambda rather than a value, so it reads
            // CrossSectionsViewModel.SelectedCrossSection at the moment it needs it, not when the
            // wrapper is built.
            this.WhenAnyValue(x => x.SelectedDesignSection)
            .Where(x => x != null)
            .Select(section => section!.ULSDesignChecks
                .Select(x => new DesignCheckViewModel(
                    designCheck: x,
                    getCrossSectionViewModel: () => CrossSectionsViewModel.SelectedCrossSection,
                    eurocodeCodeChecker: EurocodeCodeChecker,
                    calculationSettingsViewModel: CalculationSettingsViewModel,
                    inspectionService: inspectionService))
                .ToList())
            .ToPropertyEx(this, x => x.ULSDesignChecks, []);

            // Built the same way as the ULS list, from the section's SLS checks.
            this.WhenAnyValue(x => x.SelectedDesignSection)
                .Where(x => x != null)
                .Select(section => section!.SLSDesignChecks
                .Select(x => new DesignCheckViewModel(
                    designCheck: x,
                    getCrossSectionViewModel: () => CrossSectionsViewModel.SelectedCrossSection,
                    eurocodeCodeChecker: EurocodeCodeChecker,
                    calculationSettingsViewModel: CalculationSettingsViewModel,
                    inspectionService: inspectionService))
                .ToList())
                .ToPropertyEx(this, x => x.SLSDesignChecks, []);

            // Built the same way as the ULS list, from the section's detailing checks.
            this.WhenAnyValue(x => x.SelectedDesignSection)
                .Where(x => x != null)
                .Select(section => section!.DetailingDesignChecks
                .Select(x => new DesignCheckViewModel(
                    designCheck: x,
                    getCrossSectionViewModel: () => CrossSectionsViewModel.SelectedCrossSection,
                    eurocodeCodeChecker: EurocodeCodeChecker,
                    calculationSettingsViewModel: CalculationSettingsViewModel,
                    inspectionService: inspectionService))
                .ToList())
                .ToPropertyEx(this, x => x.DetailingDesignChecks, []);

            // Holds the rounded X of the most recent non-null selection. StartWith(Length.Zero)
            // gives WithLatestFrom a value before anything is selected; without it, section
            // updates would be dropped until a first selection existed.
            IObservable<Length> lastSelectedDesignSectionXKeyX_Rounded = this.WhenAnyValue(x => x.SelectedDesignSection)
                .Where(x => x != null)
                .Select(x => x!.DesignSection.XKey.X_Rounded)
                .StartWith(Length.Zero);

            // When the set of design sections changes, rebind using the last selected location.

            _ = EurocodeCodeChecker
                .WhenAnyValue(x => x.EurocodeDesignSections)
                .WithLatestFrom(lastSelectedDesignSectionXKeyX_Rounded, (sections, lastSelected) => new { sections, lastSelected })
                .Subscribe(x =>
                {
                    // Only changes to EurocodeDesignSections trigger this, not changes to the
                    // selection. For example, if the last selection was at 2.5 m and the new
                    // sections lie at 0, 2 and 3 m, the 3 m section is chosen. If no section
                    // reaches the last position, FirstOrDefault gives null and the check lists
                    // keep their previous contents.
                    SelectedDesignSection = x.sections.FirstOrDefault(s => s.DesignSection.XKey.X_Rounded >= x.lastSelected);
                });

        }

        public ModelService ModelService { get; }

        public ConcreteDesignService ConcreteDesignService { get; }

        public CrossSectionsViewModel CrossSectionsViewModel { get; }

        public EurocodeCodeChecker EurocodeCodeChecker { get; }

        public CalculationSettingsViewModel CalculationSettingsViewModel { get; }

        [ObservableAsProperty] public IReadOnlyCollection<DesignCheckViewModel> ULSDesignChecks { get; } = [];

        [ObservableAsProperty] public IReadOnlyCollection<DesignCheckViewModel> SLSDesignChecks { get; } = [];

        [ObservableAsProperty] public IReadOnlyCollection<DesignCheckViewModel> DetailingDesignChecks { get; } = [];

        /// <summary>
        /// Setting this drives the three check lists above and updates the position used for
        /// rebinding.
        /// </summary>
        [Reactive] public EurocodeDesignSection? SelectedDesignSection { get; set; } = null;
    }
}
