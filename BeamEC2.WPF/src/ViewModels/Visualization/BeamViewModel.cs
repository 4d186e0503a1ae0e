/*
 * Publishes the support reactions for the selected load combination and one Redraw signal that
 * tells the beam drawing to refresh. The constructor first resolves every dependency, then wires
 * two pipelines. The first combines the current calculation with the selected result to fill
 * ReactionResults. The second merges change notifications from the model, results, visualization
 * settings, load case visibility, inspected coordinate and span baseline into Redraw.
 * ReactionResults is itself one of Redraw's sources, so new reactions also trigger a redraw.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Result;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.ViewModels.Reinforcement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace BeamEC2.WPF.ViewModels.Visualization
{
    public class BeamViewModel : ViewModelBase
    {
        public BeamViewModel(
            ModelService? modelService = default,
            ResultService? resultService = default,
            ReinforcementService? reinforcementOptionService = default,
            LongitudinalReinforcementViewModel? longitudinalReinforcementViewModel = default,
            ShearReinforcementViewModel? shearReinforcementViewModel = default,
            SettingsService? settingsService = default,
            VisualizationService? visualizationService = default,
            DesignCheckInspectionService? designCheckInspectionService = default,
            LoadCaseManagerViewModel? loadCaseManagerViewModel = default,
            SpansViewModel? spansViewModel = default) : base("", null)
        {
            // Each dependency comes from the constructor argument when one is given, otherwise
            // from Splat's Locator; the null-forgiving operator only silences the compiler and
            // does not check for a missing registration.
            ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
            ResultService = resultService ?? Locator.Current.GetService<ResultService>()!;
            ReinforcementOptionService = reinforcementOptionService ?? Locator.Current.GetService<ReinforcementService>()!;
            LongitudinalReinforcementViewModel = longitudinalReinforcementViewModel ?? Locator.Current.GetService<LongitudinalReinforcementViewModel>()!;
            ShearReinforcementViewModel = shearReinforcementViewModel ?? Locator.Current.GetService<ShearReinforcementViewModel>()!;
            SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
            VisualizationService = visualizationService ?? Locator.Current.GetService<VisualizationService>()!;
            DesignCheckInspectionService = designCheckInspectionService ?? Locator.Current.GetService<DesignCheckInspectionService>()!;
            LoadCaseManagerViewModel = loadCaseManagerViewModel ?? Locator.Current.GetService<LoadCaseManagerViewModel>()!;
            SpansViewModel = spansViewModel ?? Locator.Current.GetService<SpansViewModel>()!;

            // CombineLatest emits only once both sources have produced a value, then on every
            // change to either. Invalid calculations are filtered out, so ReactionResults keeps
            // its previous list rather than being recomputed from an invalid model.
            ModelService.WhenAnyValue(x => x.Calculation)
                .CombineLatest(ResultService.WhenAnyValue(x => x.SelectedResult), (calculation, selectedResult) => (calculation, selectedResult))
                .Where(tpl => tpl.calculation.Validation.IsValid)
                .Select(tpl =>
                {
                    var (calculation, selectedResult) = tpl;

                    // The selected result is resolved to a load case; it may be null or belong to
                    // a different beam, for example a selection left over after the calculation
                    // was replaced.
                    var loadCase = ResultService.GetResult(selectedResult);

                    // In either case an empty list is published instead of asking the beam
                    // calculation for reactions it cannot provide.
                    if (loadCase is null || !calculation.Beam.LoadCaseCombinations.Contains(loadCase))
                    {
                        // Declared as IReadOnlyList so both branches of the lambda return the same
                        // type for Select.
                        IReadOnlyList<ReactionResult> empty = Array.Empty<ReactionResult>();
                        return empty;
                    }

                    return tpl.calculation.BeamCalculation.GetReactionResults(loadCase);
                })
                .ToPropertyEx(this, x => x.ReactionResults);


            // Each source is reduced to Unit because subscribers only need to know that something
            // changed; LogDebug labels which source fired.
            var r1 = this.WhenAnyValue(x => x.ReactionResults).ToUnit().LogDebug("Redraw ReactionResults");
            var r2 = this.WhenAnyValue(x => x.VisualizationService.DrawSupportReactions).ToUnit().LogDebug("Redraw Support Reactions.");

            var r3 = VisualizationService.WhenAnyValue(
                x => x.DrawLoadCases,
                x => x.DrawSpanLengths,
                x => x.DrawTotalLength).ToUnit().LogDebug("Redraw DrawLoadCases or DrawSpanLengths or DrawTotalLength");

            // AutoRefresh makes the cache emit a change set when any cached load case's IsVisible
            // flips, not only when items are added or removed.
            var r4 = LoadCaseManagerViewModel.LoadCaseViewModelsCache
                .Connect()
                .AutoRefresh(x => x.IsVisible).ToUnit().LogDebug("Redraw LoadCase IsVisible");

            var r5 = DesignCheckInspectionService
                .WhenAnyValue(x => x.InspectedCoordinate)
                .ToUnit().LogDebug("Redraw InspectedCoordinate");

            // Beam model or span baseline edge changed
            var r6 = ModelService
                .WhenAnyValue(x => x.BeamModel)
                .ToUnit();

            var r7 = SpansViewModel.WhenAnyValue(x => x.BaselineEdge).ToUnit();

            // Merge passes on every notification from all seven sources without debouncing, so one
            // edit that touches several sources can produce several redraws in a row.
            Redraw = Observable.Merge(r1, r2, r3, r4, r5,r6,r7);
        }

        /// <summary>
        /// Populated by ToPropertyEx in the constructor; it holds the default value until the first
        /// valid calculation and selected result arrive.
        /// </summary>
        [ObservableAsProperty] public IReadOnlyList<ReactionResult> ReactionResults { get; }

        #region Services / ViewModels 

        public ModelService ModelService { get; }
        public ResultService ResultService { get; }
        public ReinforcementService ReinforcementOptionService { get; }
        public LongitudinalReinforcementViewModel LongitudinalReinforcementViewModel { get; }
        public ShearReinforcementViewModel ShearReinforcementViewModel { get; }
        public LoadCaseManagerViewModel LoadCaseManagerViewModel { get; }
        public SpansViewModel SpansViewModel { get; }
        public SettingsService SettingsService { get; }
        public VisualizationService VisualizationService { get; }
        public DesignCheckInspectionService DesignCheckInspectionService { get; }
        
        #endregion

        public IObservable<Unit> Redraw { get; }

    }
}
