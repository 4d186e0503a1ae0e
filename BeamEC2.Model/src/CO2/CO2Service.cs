/*
 * Derives embodied-carbon figures for a beam from the model service's current calculation and
 * exposes them as reactive read-only properties. The constructor builds one shared stream for
 * concrete volume and its CO2 and a second stream for reinforcement steel weight. It then combines
 * those property outputs with the service's concrete material into a total. Two static helpers
 * return a GWP value for a concrete quality, either looked up by a Swedish database option or
 * scaled by a Norwegian low-carbon class.
 */
using System;
using System.Linq;
using BeamEC2.Core.Extensions;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Model.Model.Results;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;
using MoreLinq.Extensions;
using System.Reactive.Linq;

namespace BeamEC2.Model.CO2;

public class CO2Service : ReactiveObject
{
    readonly ModelService _modelService;

    public CO2Service(ModelService modelService = null)
    {
        // Falls back to the Splat locator when no service is passed, so ModelService must then be
        // registered there.
        _modelService = modelService ??
                        Splat.Locator.Current.GetService<ModelService>();
        var calcObs = _modelService.WhenAnyValue(x => x.Calculation)
            .Select(calculation =>
            {
                // An invalid calculation gives zero volume. Each span adds its area times its
                // length, using the input cross-section or, when a height override exists, that
                // section at the override height. For example, 0.3 m² × 5 m + 0.3 m² × 4 m = 2.7
                // m³.
                var totalVolume = calculation.Validation.IsValid
                    ? calculation.Beam.Spans.Sum(span => ((span.HeightOverride is { } h ? calculation.Beam.InputCrossSection.WithHeight(h) : calculation.Beam.InputCrossSection).Area * span.Length)
                        .CubicMeters).CubicMeters()
                    : Volume.Zero;
                // The concrete factor times the volume in cubic meters, read as kilograms; zero
                // volume yields zero.
                var totalCO2 =
                    (calculation.Beam.ConcreteMaterial.ConcreteCO2Factor * totalVolume.CubicMeters).Kilograms();
                return (totalCO2, totalVolume);
            })
            .Publish().RefCount();

        // Publish().RefCount() shares the stream, so both properties use one computation per
        // calculation change; Item2 is volume and Item1 is CO2.
        calcObs.Select(x => x.Item2).ToPropertyEx(this, x => x.TotalConcreteVolume);
        calcObs.Select(x => x.Item1).ToPropertyEx(this, x => x.TotalConcreteCO2);
        // Adds longitudinal and shear steel weight, counting a missing option as zero, and gives
        // zero for an invalid calculation.
        _modelService
            .WhenAnyValue(x => x.Calculation)
            .Select(calculation => calculation.Validation.IsValid
                ? (calculation.Beam.LongitudinalReinforcementOption?.SteelWeight ?? Mass.Zero) +
                  (calculation.Beam.ShearReinforcementOption?.SteelWeight ?? Mass.Zero)
                : Mass.Zero)
            .ToPropertyEx(this, x => x.TotalReinforcementWeight);

        // CombineLatest emits only once all three sources have a value, then on any change. The
        // material is read from the service's BeamModel. For example, 100 kg × 1.5 + 2.7 m³ × 250
        // gives 825 kg.
        this
            .WhenAnyValue(x => x.TotalReinforcementWeight)
            .CombineLatest(
                this.WhenAnyValue(x => x.TotalConcreteVolume),
                _modelService
                    .WhenAnyValue(x => x.BeamModel.ConcreteMaterial),
                (reinfWeight, concVolume, mtrl)
                    => (reinfWeight.Kilograms * mtrl.ReinforcementCO2Factor
                        + concVolume.CubicMeters * mtrl.ConcreteCO2Factor).Kilograms())
            .ToPropertyEx(this, x => x.EmbodiedCarbon);
    }

    [ObservableAsProperty]
    public Volume TotalConcreteVolume { get; }

    [ObservableAsProperty]
    public Mass TotalConcreteCO2 { get; }

    [ObservableAsProperty]
    public Mass TotalReinforcementWeight { get; }

    [ObservableAsProperty]
    public Mass EmbodiedCarbon { get; }

    /// <summary>
    /// Covers six qualities with two database options each; any other quality or option returns
    /// null.
    /// </summary>
    public static double? GetGWP_Swedish(IConcreteQuality quality,
        BoverketsKlimatdatabas boverketsKlimatdatabas)
    {
        return quality switch
        {
            ConcreteC2025 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 229.595,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 171.54999999999998,
                _ => null
            },
            ConcreteC2530 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 242.04999999999998,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 180.95,
                _ => null
            },
            ConcreteC3037 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 272.6,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 203.745,
                _ => null
            },
            ConcreteC3545 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 305.5,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 229.82999999999998,
                _ => null
            },
            ConcreteC4050 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 329.00000000000006,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 246.75,
                _ => null
            },
            ConcreteC4555 => boverketsKlimatdatabas switch
            {
                BoverketsKlimatdatabas.FabriksbetongHusbyggnad => 354.84999999999997,
                BoverketsKlimatdatabas.FabriksbetongHusbyggnadKlimatforbattrad => 267.90000000000003,
                _ => null
            },
            _ => null
        };
    }

    public static double? GetGWP_Norwegian(IConcreteQuality quality,
        Lavkarbonklasse lavkarbonklasse)
    {
        // The custom class has no fixed reduction, so it returns null before any lookup.
        if (lavkarbonklasse == Lavkarbonklasse.Custom) return null;
        var gwp = quality switch
        {
            ConcreteC2025 => 190,
            ConcreteC2530 => 200,
            ConcreteC3037 => 235,
            ConcreteC3545 => 260,
            ConcreteC4555 => 280,
            _ => default(double?)
        };
        // Qualities not listed, such as C4050, give null.
        if (gwp == null) return null;
        // The class's integer value acts as a percent reduction. For example, C3037 with a class
        // value of 40 gives 235 × 60 / 100 = 141, rounded half away from zero.
        return double.Round(gwp.Value * (100 - (int)lavkarbonklasse) / 100.0, MidpointRounding.AwayFromZero);
    }
}
