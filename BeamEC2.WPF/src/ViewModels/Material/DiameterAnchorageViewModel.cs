/*
 * Works out, for one bar diameter, the upper-edge and lower-edge anchorage lengths shown by the
 * material view, and exposes them as reactive properties. The constructor wires each property to
 * an observable pipeline over the parent material view model and its beam model. In manual mode, a
 * relative length (a multiple of the diameter) is multiplied by the diameter. In automatic mode,
 * the anchorage calculator runs with the edge's layout parameters, with this diameter substituted
 * in. The parent's ModelService must supply a beam model with concrete material and a
 * cross-section whenever automatic mode is on.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.ViewModels.Reinforcement;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material;

public class DiameterAnchorageViewModel : ReactiveObject
{
    /// <summary>
    /// Kept so that GetCalculationViewModel can read the current beam model each time a pipeline
    /// emits.
    /// </summary>
    private readonly MaterialViewModel _parent;

    public DiameterAnchorageViewModel(Length diameter, MaterialViewModel parent)
    {
        Diameter = diameter;
        // A null parent throws here, before any subscription is created.
        _parent = parent ?? throw new ArgumentNullException(nameof(parent));

        // Re-emits whenever the parent's relative length changes; for example, 40 × 12 mm gives
        // 480 mm.
        Observable
            .Select(parent.WhenAnyValue(static x => x.Ue_RelativeAnchorageLength), relative => relative * diameter)
            .ToPropertyEx(this, static x => x.Ue_AbsoluteAnchorageLength);

        Observable
            .Select(parent.WhenAnyValue(static x => x.Le_RelativeAnchorageLength), relative => relative * diameter)
            .ToPropertyEx(this, static x => x.Le_AbsoluteAnchorageLength);

        // The material and height values are discarded; they only act as triggers, so the
        // calculation is rebuilt when the concrete or the section height changes.
        // GetCalculationViewModel then re-reads both from the model.
        Observable
            .CombineLatest(
                parent.WhenAnyValue(static x => x.Ue_RelativeAnchorageLength),
                parent.WhenAnyValue(static x => x.CalculateAnchorageLengthAuto),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.ConcreteMaterial),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.CrossSection.Height),
                (relative, isAuto, _, _) => GetCalculationViewModel(relative, isAuto, isUpperEdge: true)
            )
            .ToPropertyEx(this, static x => x.Ue_CalculationViewModel);

        Observable
            .CombineLatest(
                parent.WhenAnyValue(static x => x.Le_RelativeAnchorageLength),
                parent.WhenAnyValue(static x => x.CalculateAnchorageLengthAuto),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.ConcreteMaterial),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.CrossSection.Height),
                (relative, isAuto, _, _) => GetCalculationViewModel(relative, isAuto, isUpperEdge: false)
            )
            .ToPropertyEx(this, static x => x.Le_CalculationViewModel);

        // Builds the LaTeX formula text for the upper edge; it also reacts to this object's own
        // absolute length, so the manual branch stays in step with the multiplication above.
        Observable
            .CombineLatest(
                parent.WhenAnyValue(static x => x.CalculateAnchorageLengthAuto),
                parent.WhenAnyValue(static x => x.Ue_RelativeAnchorageLength),
                this.WhenAnyValue(static x => x.Ue_AbsoluteAnchorageLength),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.ConcreteMaterial),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.CrossSection.Height),
                (isAuto, defaultRelative, defaultAbsolute, _, _) =>
                {
                    if (isAuto)
                    {
                        // The record `with` expression yields a copy carrying this diameter, so
                        // the material's stored upper-edge parameters are not altered.
                        var parms = parent.ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters with
                        {
                            ReinforcementDiameter = Diameter
                        };
                        var h = parent.ModelService.BeamModel.CrossSection.Height;
                        // The distance from the top face to the bar centre is the cover plus half
                        // the diameter; for example, 30 mm cover and a 12 mm bar give 36 mm.
                        var a = parms.ActualCover + 0.5 * Diameter;
                        var calc = AnchorageLengthCalculator.GetAnchorageLength(parms, 
                            parent.ModelService.BeamModel.ConcreteMaterial, h, a, true);
                        // Dividing one Length by another gives a plain ratio; for example, 480 mm
                        // / 12 mm = 40.
                        var relativeValue = calc.Result / Diameter;

                        return
                            $"l{"bd".Sub()}={relativeValue.ToUnitValue(1).ToLaTeX()}\\cdot\\phi={calc.Result.ToUnitValue(1).ToLaTeX()}\\,\\mathrm{{mm}}";
                    }

                    // Manual mode shows the parent's relative value and the absolute length
                    // derived from it, without calling the calculator.
                    return
                        $"l{"bd".Sub()}={defaultRelative.ToUnitValue(1).ToLaTeX()}\\cdot\\phi={defaultAbsolute.ToUnitValue(1).ToLaTeX()}\\,\\mathrm{{mm}}";
                })
            .ToPropertyEx(this, static x => x.Ue_CompleteFormula);

        Observable
            .CombineLatest(
                parent.WhenAnyValue(static x => x.CalculateAnchorageLengthAuto),
                parent.WhenAnyValue(static x => x.Le_RelativeAnchorageLength),
                this.WhenAnyValue(static x => x.Le_AbsoluteAnchorageLength),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.ConcreteMaterial),
                parent.ModelService.WhenAnyValue(static x => x.BeamModel.CrossSection.Height),
                (isAuto, defaultRelative, defaultAbsolute, _, _) =>
                {
                    if (isAuto)
                    {
                        // Uses the lower-edge parameters, again copied with this diameter
                        // substituted in.
                        var parms = parent.ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters with
                        {
                            ReinforcementDiameter = Diameter
                        };
                        var h = parent.ModelService.BeamModel.CrossSection.Height;
                        var concreteMaterial =
                            parent.ModelService.BeamModel.ConcreteMaterial;
                        // Also measured from the top face, so the bar centre sits at h minus the
                        // cover minus half the diameter; for example, h 500 mm, cover 30 mm and a
                        // 12 mm bar give 464 mm.
                        var a = h - parms.ActualCover - 0.5 * Diameter;
                        var calc = AnchorageLengthCalculator.GetAnchorageLength(parms, 
                            concreteMaterial, h, a,
                            true);
                        var relativeValue = calc.Result / Diameter;

                        return
                            $"l{"bd".Sub()}={relativeValue.ToUnitValue(1).ToLaTeX()}\\cdot\\phi={calc.Result.ToUnitValue(1).ToLaTeX()}\\,\\mathrm{{mm}}";
                    }

                    return
                        $"l{"bd".Sub()}={defaultRelative.ToUnitValue(1).ToLaTeX()}\\cdot\\phi={defaultAbsolute.ToUnitValue(1).ToLaTeX()}\\,\\mathrm{{mm}}";
                })
            .ToPropertyEx(this, static x => x.Le_CompleteFormula);
    }

    /// <summary>
    /// Fixed at construction; every pipeline and the helper close over this value.
    /// </summary>
    public Length Diameter { get; }

    [ObservableAsProperty] public Length Ue_AbsoluteAnchorageLength { get; }

    [ObservableAsProperty] public Length Le_AbsoluteAnchorageLength { get; }

    /// <summary>
    /// Null until the combined pipeline first emits.
    /// </summary>
    [ObservableAsProperty] public CalculationViewModel<Length>? Ue_CalculationViewModel { get; }

    [ObservableAsProperty] public CalculationViewModel<Length>? Le_CalculationViewModel { get; }

    [ObservableAsProperty] public string? Ue_CompleteFormula { get; }

    [ObservableAsProperty] public string? Le_CompleteFormula { get; }

    /// <summary>
    /// Produces the calculation entry for one edge: the calculator's result in automatic mode,
    /// otherwise a user-defined value of relativeLength times Diameter.
    /// </summary>
    private CalculationViewModel<Length> GetCalculationViewModel(double relativeLength, bool isAuto,
        bool isUpperEdge)
    {
        var edgeText = isUpperEdge ? "Upper Edge" : "Lower Edge";
        // Gives, for example, "Upper Edge Anchorage Length ϕ12 mm"; the 0.# format prints a 12.5
        // mm bar as 12.5.
        var propertyName = $"{edgeText} Anchorage Length \u03d5{Diameter.Millimeters:0.#} mm";

        if (isAuto)
        {
            var parms = (isUpperEdge
                ? _parent.ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters
                : _parent.ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters) with
            {
                ReinforcementDiameter = Diameter
            };
            var h = _parent.ModelService.BeamModel.CrossSection.Height;
            // Uses the same edge-dependent distance as the formula pipelines, so the listed
            // calculation and the formula agree.
            var a = isUpperEdge
                ? parms.ActualCover + 0.5 * Diameter
                : h - parms.ActualCover - 0.5 * Diameter;

            var anchorageLength = AnchorageLengthCalculator.GetAnchorageLength(parms,
                _parent.ModelService.BeamModel.ConcreteMaterial, h, a, true);
            return new CalculationViewModel<Length>(anchorageLength, null, null, null, shortDescription: propertyName);
        }

        // Manual entry: relativeLength is treated as a multiple of the diameter and labelled l_bd.
        return new CalculationViewModel<Length>(
            Calculation<Length>.UserDefined(relativeLength * Diameter, $"l{"bd".Sub()}",
                static x => x.ToUnitValue()), null, null, null, shortDescription: propertyName);
    }
}
