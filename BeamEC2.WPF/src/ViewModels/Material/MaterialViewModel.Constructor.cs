/*
 * Builds the material view model. It creates one view model per concrete grade and one per
 * reinforcement grade. All concrete view models share a single published national-annex stream,
 * which is connected only after every one of them has subscribed. It fills three lists of output
 * variables that read live values from the model service and unit labels from the settings
 * service. It keeps the selected concrete entry in step with the model and derives three
 * visibility flags from the model. It also builds a diameter-sorted anchorage table, a clipboard
 * command, and a stream that recomputes CO₂ whenever the concrete or either CO₂ option changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Controls;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using BeamEC2.Utilities.Extensions;
using DynamicData;
using ReactiveUI;
using Splat;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material
{
    public partial class MaterialViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Each service that is not passed in is resolved from Splat's locator. The base class
        /// receives an ExposureClassValidator and the "Material" name.
        /// </summary>
        public MaterialViewModel(ModelService? modelService = null, SettingsService? settingsService = null) : base(new ExposureClassValidator(), "Material")
        {
            // The settings service supplies the pressure unit label shown beside the strength
            // values further down.
            _settingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
            ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;

            // Create observable from ModelService.NationalAnnex
            var ss = ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.NationalAnnex).Publish();

            // Entries are keyed by each grade's Name. The initializer assigns through the indexer,
            // so a second grade with the same Name would silently replace the first rather than
            // throw. Every entry gets the same unconnected published stream `ss`, so they all
            // share one subscription to the model's national annex.
            ConcreteViewModels = new()
            {
                [ConcreteC2025.Instance.Name] = new(ConcreteC2025.Instance, ss),
                [ConcreteC2530.Instance.Name] = new(ConcreteC2530.Instance, ss),
                [ConcreteC2835.Instance.Name] = new(ConcreteC2835.Instance, ss),
                [ConcreteC3037.Instance.Name] = new(ConcreteC3037.Instance, ss),
                [ConcreteC3240.Instance.Name] = new(ConcreteC3240.Instance, ss),
                [ConcreteC3545.Instance.Name] = new(ConcreteC3545.Instance, ss),
                [ConcreteC4050.Instance.Name] = new(ConcreteC4050.Instance, ss),
                [ConcreteC4555.Instance.Name] = new(ConcreteC4555.Instance, ss),

                [ConcreteK20.Instance.Name] = new(ConcreteK20.Instance, ss),
                [ConcreteK25.Instance.Name] = new(ConcreteK25.Instance, ss),
                [ConcreteK30.Instance.Name] = new(ConcreteK30.Instance, ss),
                [ConcreteK35.Instance.Name] = new(ConcreteK35.Instance, ss),
                [ConcreteK40.Instance.Name] = new(ConcreteK40.Instance, ss),
                [ConcreteK45.Instance.Name] = new(ConcreteK45.Instance, ss),
                [ConcreteK50.Instance.Name] = new(ConcreteK50.Instance, ss),
                [ConcreteK55.Instance.Name] = new(ConcreteK55.Instance, ss),
                [ConcreteK60.Instance.Name] = new(ConcreteK60.Instance, ss),

                [ConcreteK20Bbk94.Instance.Name] = new(ConcreteK20Bbk94.Instance, ss),
                [ConcreteK25Bbk94.Instance.Name] = new(ConcreteK25Bbk94.Instance, ss),
                [ConcreteK30Bbk94.Instance.Name] = new(ConcreteK30Bbk94.Instance, ss),
                [ConcreteK35Bbk94.Instance.Name] = new(ConcreteK35Bbk94.Instance, ss),
                [ConcreteK40Bbk94.Instance.Name] = new(ConcreteK40Bbk94.Instance, ss),
                [ConcreteK45Bbk94.Instance.Name] = new(ConcreteK45Bbk94.Instance, ss),
                [ConcreteK50Bbk94.Instance.Name] = new(ConcreteK50Bbk94.Instance, ss),
                [ConcreteK55Bbk94.Instance.Name] = new(ConcreteK55Bbk94.Instance, ss),
                [ConcreteK60Bbk94.Instance.Name] = new(ConcreteK60Bbk94.Instance, ss),

                [ConcreteCustom.Default.Name] = new(ConcreteCustom.Default, ss)
            };

            // This table reuses the instances already stored in ConcreteViewModels instead of
            // creating new ones, so both dictionaries point at the same objects. Indexing a name
            // missing from ConcreteViewModels would throw KeyNotFoundException.
            var swedishOnlyConcreteViewModels = new Dictionary<string, ConcreteViewModel>()
            {
                [ConcreteC2835.Instance.Name] = ConcreteViewModels[ConcreteC2835.Instance.Name],
                [ConcreteC3240.Instance.Name] = ConcreteViewModels[ConcreteC3240.Instance.Name],
                [ConcreteK20.Instance.Name] = ConcreteViewModels[ConcreteK20.Instance.Name],
                [ConcreteK25.Instance.Name] = ConcreteViewModels[ConcreteK25.Instance.Name],
                [ConcreteK30.Instance.Name] = ConcreteViewModels[ConcreteK30.Instance.Name],
                [ConcreteK35.Instance.Name] = ConcreteViewModels[ConcreteK35.Instance.Name],
                [ConcreteK40.Instance.Name] = ConcreteViewModels[ConcreteK40.Instance.Name],
                [ConcreteK45.Instance.Name] = ConcreteViewModels[ConcreteK45.Instance.Name],
                [ConcreteK50.Instance.Name] = ConcreteViewModels[ConcreteK50.Instance.Name],
                [ConcreteK55.Instance.Name] = ConcreteViewModels[ConcreteK55.Instance.Name],
                [ConcreteK60.Instance.Name] = ConcreteViewModels[ConcreteK60.Instance.Name],

                [ConcreteK20Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK20Bbk94.Instance.Name],
                [ConcreteK25Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK25Bbk94.Instance.Name],
                [ConcreteK30Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK30Bbk94.Instance.Name],
                [ConcreteK35Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK35Bbk94.Instance.Name],
                [ConcreteK40Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK40Bbk94.Instance.Name],
                [ConcreteK45Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK45Bbk94.Instance.Name],
                [ConcreteK50Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK50Bbk94.Instance.Name],
                [ConcreteK55Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK55Bbk94.Instance.Name],
                [ConcreteK60Bbk94.Instance.Name] = ConcreteViewModels[ConcreteK60Bbk94.Instance.Name],
            };

            // Steel grades are keyed by Name in the same way, but they are built without the
            // national-annex stream.
            var steelViewModels = new Dictionary<string, SteelViewModel>()
            {
                [ReinforcementK500CT.Instance.Name] = new(ReinforcementK500CT.Instance),
                [ReinforcementKs40.Instance.Name] = new(ReinforcementKs40.Instance),
                [ReinforcementKs60.Instance.Name] = new(ReinforcementKs60.Instance),
                [ReinforcementCustom.Default.Name] = new(ReinforcementCustom.Default)
            };

            // Connect starts the shared stream only after every concrete view model has
            // subscribed. WhenAnyValue emits the current annex on connection, so each of them
            // receives that first value. If Connect ran earlier, the value would already have been
            // emitted and they would miss it.
            ss.Connect();

            // One validator instance is shared, and it is attached only to the fck row.
            var greaterThanZeroValidator = new GreaterThanZeroValidator();
            // Each row holds a subscripted symbol, a description, a value stream, an empty
            // callback, a unit-label stream and a flag stream. For the four strengths the flag is
            // false only while the quality is ConcreteCustom. Ecm is read explicitly in
            // gigapascals to match its fixed "GPa" label. The CO₂ row combines three streams so
            // the flag is re-evaluated when either CO₂ option changes, but the flag itself depends
            // only on the concrete material. The cost row's flag is always true.
            ConcreteOutputVariables = new List<OutputVariable>
            {
                new("f" + "ck".Sub(), "Concrete characteristic compressive strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality!.fck).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality).Select(x => x is not ConcreteCustom), greaterThanZeroValidator),
                new("f" + "cm".Sub(), "Concrete mean compressive strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality!.fcm).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality).Select(x => x is not ConcreteCustom)),
                new("f" + "ctk0,05".Sub(), "Concrete 5th-percentile tensile strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality!.fctk005).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality).Select(x => x is not ConcreteCustom)),
                new("f" + "ctm".Sub(), "Concrete mean tensile strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality!.fctm).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality).Select(x => x is not ConcreteCustom)),
                new("E" + "cm".Sub(), "Concrete mean elasticity modulus", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality!.Ecm).Select(x => x.Gigapascals), x => { }, Observable.Return("GPa"), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality).Select(x => x is not ConcreteCustom)),
                new("CO" + "2".Sub(), "Concrete GWP (Global Warming Potential)", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteCO2Factor), x => { }, Observable.Return("kg CO₂eq/m³"), Observable.CombineLatest(ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial), this.WhenAnyValue(x => x.Lavkarbonklasse), this.WhenAnyValue(x => x.BoverketsKlimatdatabas), (concreteMaterial, lavkarbonklasse, boverketsKlimatdatabas) => concreteMaterial?.ConcreteQuality is not ConcreteCustom)),
                new("Cost", "Concrete Cost", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteCostFactor), x => { }, Observable.Return("SEK/m³"), Observable.Return(true)),
            };

            // Following the same pattern, fyk and Es are flagged false only for
            // ReinforcementCustom, while the CO₂ and cost rows are always flagged true.
            LongitudinalReinforcementOutputVariables = new List<OutputVariable>
            {
                new("f" + "yk".Sub(), "Reinforcing steel characteristic yield strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.LongitudinalReinforcementQuality!.fyk).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.LongitudinalReinforcementQuality).Select(x => x is not ReinforcementCustom)),
                new("E" + "s".Sub(), "Reinforcing steel elasticity modulus", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.LongitudinalReinforcementQuality!.Es).Select(x => x.Gigapascals), x => { }, Observable.Return("GPa"), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.LongitudinalReinforcementQuality).Select(x => x is not ReinforcementCustom)),
                new("CO" + "2".Sub(), "Reinforcement GWP (Global Warming Potential)", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ReinforcementCO2Factor), x => { }, Observable.Return("kg CO₂eq/kg"), Observable.Return(true)),
                new("Cost", "Reinforcement Cost", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ReinforcementCostFactor), x => { }, Observable.Return("SEK/kg"), Observable.Return(true)),
            };

            // Shear reinforcement shows only strength and stiffness, with no CO₂ or cost rows.
            ShearReinforcementOutputVariables = new List<OutputVariable>
            {
                new("f" + "yk".Sub(), "Reinforcing steel characteristic yield strength", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ShearReinforcementQuality!.fyk).Select(x => x.Value), x => { }, _settingsService.WhenAnyValue(x => x.PressureUnitString), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ShearReinforcementQuality).Select(x => x is not ReinforcementCustom)),
                new("E" + "s".Sub(), "Reinforcing steel elasticity modulus", ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ShearReinforcementQuality!.Es).Select(x => x.Gigapascals), x => { }, Observable.Return("GPa"), ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ShearReinforcementQuality).Select(x => x is not ReinforcementCustom)),
            };

            // Whenever the model's concrete material changes, this finds the matching grade view
            // model. It assigns the backing field directly and raises the change notification by
            // hand. Any exception, such as a missing match, is written to the console and ends
            // this subscription.
            ModelService
            .WhenAnyValue(x => x.BeamModel!.ConcreteMaterial)
            .Do(m =>
            {
                // Every custom quality maps to the single ConcreteCustom.Default entry, whatever
                // its own name. Any other quality is matched by Name; for example, a model holding
                // ConcreteC3037 selects the entry whose Concrete.Name equals
                // ConcreteC3037.Instance.Name. First throws if no entry has that name.
                _concreteQuality = m.ConcreteQuality is ConcreteCustom
                    ? ConcreteViewModels[ConcreteCustom.Default.Name]
                    : ConcreteViewModels.Values.First(x => x.Concrete.Name == m.ConcreteQuality.Name);
                this.RaisePropertyChanged(nameof(ConcreteQuality));
            })
            .Subscribe(_ => { }, exception => { Console.WriteLine(exception); });

            // Both selection lists are built from the dictionary values, so they hold the same
            // instances the sync logic above selects from.
            ConcreteQualities = new(ConcreteViewModels.Select(x => x.Value));
            ReinforcementQualities = new(steelViewModels.Select(x => x.Value));

            // The ductility-class input is visible only while the longitudinal reinforcement is
            // ReinforcementCustom.
            ReactiveUI.Fody.Helpers.ObservableAsPropertyExtensions.ToPropertyEx(ModelService
                .WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.LongitudinalReinforcementQuality)
                .Select(x => x is ReinforcementCustom), this, x => x.IsStatedDuctilityClassVisible);

            // The flag is true only for a non-null annex whose exact runtime type is not
            // GeneralNationalAnnex. Because GetType is compared exactly, a subclass of
            // GeneralNationalAnnex also counts as true. A null annex gives false.
            ReactiveUI.Fody.Helpers.ObservableAsPropertyExtensions.ToPropertyEx(ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.NationalAnnex)
                .Select(x => x != null && x.GetType() != typeof(BeamEC2.Core.Eurocode.NationalAnnex.GeneralNationalAnnex)), this, x => x.IsLavkarbonklasseVisible);

            // The same predicate drives this second flag, so the two visibility flags always
            // change together.
            ReactiveUI.Fody.Helpers.ObservableAsPropertyExtensions.ToPropertyEx(ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.NationalAnnex)
                .Select(x => x != null && x.GetType() != typeof(BeamEC2.Core.Eurocode.NationalAnnex.GeneralNationalAnnex)), this, x => x.IsBoverketsKlimatdatabasVisible);

            // ProduceDiameterAnchorage fills a DynamicData cache keyed by each Length's Value.
            // Each cached item is turned into an anchorage view model and marshalled to the main
            // thread before binding. The bound list is sorted in descending order of Diameter,
            // because the comparer compares y with x; for example, 8, 16 and 12 are shown as 16,
            // 12, 8.
            DynamicData.ObservableCacheEx.AsObservableCache(DynamicData.ObservableChangeSet.Create<Length, double>(cache =>
            {
                return ProduceDiameterAnchorage(cache);
            }, x => x.Value!)).Connect()
                .Transform(CreateAnchorage)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .SortAndBind(out _diameterAnchorages, Comparer<DiameterAnchorageViewModel>.Create((x, y) => y.Diameter.CompareTo(x.Diameter)))
                .Subscribe();

            // The command copies the given StackPanel to the clipboard and runs on the main-thread
            // scheduler.
            CopyToClipboardCommand = this.CreateObservableCommand<StackPanel>(x => ClipboardService.CopyElementToClipboard(x), "CopyToClipboardCommand", null, RxSchedulers.MainThreadScheduler);

            // CombineLatest emits only after all three streams have produced a value. Each
            // WhenAnyValue emits its current value on subscription, so UpdateCO2 runs once during
            // construction. After that it runs again on any change to the concrete quality,
            // Lavkarbonklasse or BoverketsKlimatdatabas. The values it returns are discarded by
            // the empty Subscribe.
            Observable.CombineLatest(ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.ConcreteQuality), this.WhenAnyValue(x => x.Lavkarbonklasse), this.WhenAnyValue(x => x.BoverketsKlimatdatabas), (concreteQuality, lavkarbonklasse, boverketsKlimatdatabas) =>
            {
                return UpdateCO2(concreteQuality, lavkarbonklasse, boverketsKlimatdatabas);
            }).Subscribe();

            ModelService.WhenAnyValue(x => x.BeamModel!.ConcreteMaterial!.NationalAnnex)
            .Do(nationalAnnex =>
            {
            })
            .Subscribe();
        }
    }
}
