/*
 * Holds the concrete, reinforcement and exposure settings of a beam as an immutable object, and
 * derives from them the covers, bar and layer spacings, crack parameters and anchorage lengths
 * that other calculations read. The public constructor stores every input and then computes the
 * derived values in a fixed order: lower-edge cover and layout first, then the upper edge, then
 * output parameters, side cover and anchorage. Changes go through UpdateWith or
 * WithExposureClassEnforced, which build a new instance so every derived value is recomputed. Only
 * DataMember properties are serialized, and the static Migrate_ methods rewrite older JSON step by
 * step into the shape the constructor expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BeamEC2.Core.Eurocode;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using CommunityToolkit.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Material.Concrete;

/// <summary>
/// Marked for the Weingartner migration library, which runs the static Migrate_N methods below on
/// older JSON before deserializing it. The Version property is set to the number of the last of
/// these methods.
/// </summary>
[DataContract]
[Migratable("761210688")]
public class ConcreteMaterial
{

    /// <summary>
    /// Supplies the defaults for Default. It delegates to the JSON constructor, so the defaults
    /// pass through the same clamping and derived calculations. Each spacing argument evaluates 16
    /// + max(20, 24, 21) = 40, rounds it to the nearest multiple of 5, and gives 40 mm.
    /// </summary>
    private ConcreteMaterial()
        : this(
            ConcreteC3037.Instance,
            ReinforcementK500CT.Instance,
            ReinforcementK500CT.Instance,
            2.5,
            16.Millimeters(),
            16.Millimeters(),
            8.Millimeters(),
            30.Millimeters(),
            (16d + new[] { 20d, 24d, 21d }.Max()).RoundToNearestMultiple(5).Millimeters(),
            (16d + new[] { 20d, 24d, 21d }.Max()).RoundToNearestMultiple(5).Millimeters(),
            (16d + new[] { 20d, 24d, 21d }.Max()).RoundToNearestMultiple(5).Millimeters(),
            (16d + new[] { 20d, 24d, 21d }.Max()).RoundToNearestMultiple(5).Millimeters(),
            16.Millimeters(),
            true,
            SwedishNationalAnnexEKS12.Instance,
            280, 0.596, 3000, 9,
            800.Millimeters(), 800.Millimeters(), //Some very high values which don't make sense
            false,
            new CreepShrinkageParameters(),
            false,
            new ExposureClassInputParameters(),
            ConcreteExposureClass.XC1, ConcreteExposureClass.XC1,
            new ExposureClassOutputParameters(
                1,
                0.3.Millimeters(),
                30.Millimeters()
            ),
            new ExposureClassOutputParameters(
                1,
                0.3.Millimeters(),
                30.Millimeters()
            )
        )
    {

    }

    /// <summary>
    /// Newtonsoft.Json uses this constructor for deserialization, and UpdateWith uses it too. Its
    /// parameter names match the serialized property names so Json.NET can bind them.
    /// statedDuctilityClass is optional, so JSON without that member still binds.
    /// </summary>
    [JsonConstructor]
    public ConcreteMaterial(
        IConcreteQuality concreteQuality,
        IReinforcementQuality longitudinalReinforcementQuality,
        IReinforcementQuality shearReinforcementQuality,
        double cotTheta,
        Length ue_diameter,
        Length le_diameter,
        Length shear_diameter,
        Length side_userdefinedCover,
        Length ue_userdefinedFreeBarSpacing,
        Length le_userdefinedFreeBarSpacing,
        Length ue_userdefinedFreeLayerSpacing,
        Length le_userdefinedFreeLayerSpacing,
        Length aggregateSize,
        bool isMinimumSpacingsEnforced,
        INationalAnnex nationalAnnex,
        double concreteCO2Factor,
        double reinforcementCO2Factor,
        double concreteCostFactor,
        double reinforcementCostFactor,
        Length ue_UserdefinedAnchorageLength,
        Length le_UserdefinedAnchorageLength,
        bool calculateAnchorageLengthAuto,
        CreepShrinkageParameters creepShrinkageParameters,
        bool isExposureClassEnforced,
        ExposureClassInputParameters exposureClassInputParameters,
        ConcreteExposureClass exposureClass_UpperEdge,
        ConcreteExposureClass exposureClass_LowerEdge,
        ExposureClassOutputParameters exposureClassUserdefParams_UpperEdge,
        ExposureClassOutputParameters exposureClassUserdefParams_LowerEdge,
        DuctilityClass? statedDuctilityClass = null)
    {
        // Written on every construction, so a reloaded object reports the current schema number,
        // which matches the last Migrate_ method.
        Version = 8;     //increment on breaking changes

        // A free bar spacing smaller than the bar diameter is raised to the diameter before it is
        // stored, so the stored user value can differ from the argument. With a 16 mm bar and 10
        // mm entered, 16 mm is kept.
        if (ue_userdefinedFreeBarSpacing < ue_diameter) ue_userdefinedFreeBarSpacing = ue_diameter;
        if (le_userdefinedFreeBarSpacing < le_diameter) le_userdefinedFreeBarSpacing = le_diameter;

        // All input properties are assigned before any derived value is computed.
        // ExposureClass_UpperEdgeOrShared and the later reads of IsExposureClassEnforced and
        // ExposureClassInputParameters go through the properties, not the arguments.
        ConcreteQuality = concreteQuality;

        LongitudinalReinforcementQuality = longitudinalReinforcementQuality;

        ShearReinforcementQuality = shearReinforcementQuality;

        CotTheta = cotTheta;

        Ue_Diameter = ue_diameter;

        Le_Diameter = le_diameter;

        Shear_Diameter = shear_diameter;

        Side_UserdefinedCover = side_userdefinedCover;

        Ue_UserdefinedFreeBarSpacing = ue_userdefinedFreeBarSpacing;

        Le_UserdefinedFreeBarSpacing = le_userdefinedFreeBarSpacing;

        Ue_UserdefinedFreeLayerSpacing = ue_userdefinedFreeLayerSpacing;

        Le_UserdefinedFreeLayerSpacing = le_userdefinedFreeLayerSpacing;

        AggregateSize = aggregateSize;

        IsMinimumSpacingsEnforced = isMinimumSpacingsEnforced;

        NationalAnnex = nationalAnnex;

        ConcreteCO2Factor = concreteCO2Factor; 

        ReinforcementCO2Factor = reinforcementCO2Factor;

        ConcreteCostFactor = concreteCostFactor;

        ReinforcementCostFactor = reinforcementCostFactor;

        Ue_UserdefinedAnchorageLength = ue_UserdefinedAnchorageLength;

        Le_UserdefinedAnchorageLength = le_UserdefinedAnchorageLength;

        CalculateAnchorageLengthAuto = calculateAnchorageLengthAuto;

        CreepShrinkageParameters = creepShrinkageParameters;

        IsExposureClassEnforced = isExposureClassEnforced;

        ExposureClassInputParameters = exposureClassInputParameters;

        ExposureClass_UpperEdge = exposureClass_UpperEdge;

        ExposureClass_LowerEdge = exposureClass_LowerEdge;

        ExposureClassUserdefParams_UpperEdge = exposureClassUserdefParams_UpperEdge;

        ExposureClassUserdefParams_LowerEdge = exposureClassUserdefParams_LowerEdge;

        StatedDuctilityClass = statedDuctilityClass;

        // Lower-edge nominal cover. Without enforced exposure class, it is the user's minimum
        // cover wrapped as a user-defined calculation with symbol c_nom. With enforcement, it
        // comes from the Eurocode cover calculation, using the lower bar and stirrup diameters,
        // the aggregate size and the lower-edge class.
        var lower_side_standardCoverCalc = !IsExposureClassEnforced
            ? Calculation<Length>.UserDefined(ExposureClassUserdefParams_LowerEdge.MinimumCover, $"c{"nom".Sub()}", x => x.ToUnitValue())
            : new EurocodeConcreteCoverCalculation(
                    nationalAnnex,
                    le_diameter,
                    shear_diameter,
                    aggregateSize,
                    exposureClass_LowerEdge,
                    exposureClassInputParameters)
                .c_nom;


        // The lower layout is built before the upper one because the upper cover may copy its
        // ActualCover. With enforced minimums, centre bar spacing is the diameter plus the largest
        // of k1 × diameter, aggregate + k2, and 20 mm. Otherwise it is the user free spacing plus
        // the diameter, so 40 mm free with a 16 mm bar gives 56 mm. Layer spacing follows the same
        // split.
        LowerEdgeReinforcementLayoutParameters = new(
            le_diameter,
            shear_diameter,
            lower_side_standardCoverCalc,
            isMinimumSpacingsEnforced
                ? le_diameter + Enumerable.Max(new[]
                {
                    nationalAnnex.chp82_k1_bar * le_diameter,
                    aggregateSize + nationalAnnex.chp82_k2,
                    20.Millimeters()
                })
                : le_userdefinedFreeBarSpacing + le_diameter,
            isMinimumSpacingsEnforced
                ? ReinforcementLayoutParameters.GetRequiredLayerCenterSpacing(le_diameter, aggregateSize, nationalAnnex)
                : le_userdefinedFreeLayerSpacing + le_diameter
        );

        // The upper-edge cover has three cases. Enforced uses the Eurocode calculation with
        // ExposureClass_UpperEdgeOrShared. Not enforced with separate edges uses the upper user
        // minimum cover. Not enforced with shared edges reuses the lower layout's actual cover
        // calculation.
        var upper_side_standardCoverCalc = !IsExposureClassEnforced
            ? ExposureClassInputParameters.UseDifferentUpperAndLower
                ? Calculation<Length>.UserDefined(ExposureClassUserdefParams_UpperEdge.MinimumCover, $"c{"nom".Sub()}", x => x.ToUnitValue())
                : LowerEdgeReinforcementLayoutParameters.ActualCover
            : new EurocodeConcreteCoverCalculation(
                    nationalAnnex,
                    ue_diameter,
                    shear_diameter,
                    aggregateSize,
                    ExposureClass_UpperEdgeOrShared,
                    exposureClassInputParameters)
                .c_nom;

        // Mirrors the lower layout using the upper bar diameter and the upper user spacings, so
        // both edges follow the same spacing rules.
        UpperEdgeReinforcementLayoutParameters = new(
            ue_diameter,
            shear_diameter,
            upper_side_standardCoverCalc,
            isMinimumSpacingsEnforced
                ? ue_diameter + Enumerable.Max(new[]
                {
                    nationalAnnex.chp82_k1_bar * ue_diameter,
                    aggregateSize + nationalAnnex.chp82_k2,
                    20.Millimeters()
                })
                : ue_userdefinedFreeBarSpacing + ue_diameter,
            isMinimumSpacingsEnforced
                ? ReinforcementLayoutParameters.GetRequiredLayerCenterSpacing(ue_diameter, aggregateSize, nationalAnnex)
                : ue_userdefinedFreeLayerSpacing + ue_diameter
        );

        // With enforcement off, the user-defined lower parameters are passed through unchanged.
        // With it on, crack safety factor and maximum crack width come from the input parameters
        // for the lower class, and the cover comes from the lower layout's actual cover.
        ExposureClassOutputParameters_LowerEdge = !IsExposureClassEnforced
            ? exposureClassUserdefParams_LowerEdge
            : new(exposureClassInputParameters.GetCrackSafetyFactor(exposureClass_LowerEdge), exposureClassInputParameters.GetMaximumCrackWidth(exposureClass_LowerEdge), LowerEdgeReinforcementLayoutParameters.ActualCover);


        // When the edges share settings, the upper output parameters are the very same object as
        // the lower ones, whatever the upper user-defined values hold. Only with separate edges is
        // the upper edge resolved on its own, by the same enforced or user-defined split.
        ExposureClassOutputParameters_UpperEdge = !ExposureClassInputParameters.UseDifferentUpperAndLower
            ? ExposureClassOutputParameters_LowerEdge
            : !IsExposureClassEnforced
                ? exposureClassUserdefParams_UpperEdge
                : new(exposureClassInputParameters.GetCrackSafetyFactor(ExposureClass_UpperEdge), exposureClassInputParameters.GetMaximumCrackWidth(ExposureClass_UpperEdge), UpperEdgeReinforcementLayoutParameters.ActualCover);

        // Side cover is the user value unless enforcement is on. In that case it is the larger of
        // the two edge covers, so 35 mm upper and 30 mm lower give 35 mm.
        Side_ActualCover = !IsExposureClassEnforced
            ? side_userdefinedCover
            : MathHelper.Max(UpperEdgeReinforcementLayoutParameters.ActualCover.Result, LowerEdgeReinforcementLayoutParameters.ActualCover.Result);

        // A fixed section height used only to place the bars for the automatic anchorage
        // calculation. Both positions are measured from the top: the upper bar centre at cover
        // plus half a diameter, the lower bar centre at 600 mm minus that. With 30 mm cover and 16
        // mm bars this gives 38 mm and 562 mm.
        Length assumedCrossSectionLength = 600.Millimeters();

        // Manual anchorage keeps the user's length and builds report strings showing it as a
        // multiple of the bar diameter; 800 mm with a 16 mm bar reads 50 φ and 50 · 16. Automatic
        // anchorage passes this instance to the calculator while the constructor is still running,
        // so only properties assigned above are set when it reads them.
        Ue_ActualAbsoluteAnchorageLength = !CalculateAnchorageLengthAuto
            ? Calculation<Length>.Success(ue_UserdefinedAnchorageLength, $"l{"bd".Sub()}", $"{(ue_UserdefinedAnchorageLength / UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter).ToUnitValue(0, 1, "").ToLaTeX(false)} {"\\phi"}", $"{(ue_UserdefinedAnchorageLength / UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter).ToUnitValue(0, 1, "").ToLaTeX(false)} \\cdot {UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter.ToUnitValue(0, 1, "").ToLaTeX(false)}", x => x.ToUnitValue())
            : AnchorageLengthCalculator.GetAnchorageLength(UpperEdgeReinforcementLayoutParameters, this, assumedCrossSectionLength, UpperEdgeReinforcementLayoutParameters.ActualCover + 0.5 * UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter, true);

        // Same as the upper edge but for the lower bars, whose position is passed as the distance
        // from the top of the assumed 600 mm section.
        Le_ActualAbsoluteAnchorageLength = !CalculateAnchorageLengthAuto
            ? Calculation<Length>.Success(le_UserdefinedAnchorageLength, $"l{"bd".Sub()}", $"{(le_UserdefinedAnchorageLength / LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter).ToUnitValue(0, 1, "").ToLaTeX(false)} {"\\phi"}", $"{(le_UserdefinedAnchorageLength / LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter).ToUnitValue(0, 1, "").ToLaTeX(false)} \\cdot {LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter.ToUnitValue(0, 1, "").ToLaTeX(false)}", x => x.ToUnitValue())
            : AnchorageLengthCalculator.GetAnchorageLength(LowerEdgeReinforcementLayoutParameters, this, assumedCrossSectionLength, assumedCrossSectionLength - LowerEdgeReinforcementLayoutParameters.ActualCover - 0.5 * LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter, true);

        // Relative anchorage divides the absolute length by the bar diameter (800 mm / 16 mm = 50)
        // and shows it in units of φ. It carries over the absolute calculation's equation lines so
        // the report keeps the derivation.
        Ue_ActualRelativeAnchorageLength = Calculation<double>.Success(Ue_ActualAbsoluteAnchorageLength.Result / UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter, $"l{"bd,rel".Sub()}", $@"\frac{{ {Ue_ActualAbsoluteAnchorageLength.Symbol} }}{{ {"\\phi"} }}", $@"\frac{{ {Ue_ActualAbsoluteAnchorageLength.ResStr} }}{{ {UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter.Millimeters.ToUnitValue(0, 1, "").ToLaTeX(false)} }}", x => x.ToUnitValue("\\phi"), Ue_ActualAbsoluteAnchorageLength.LatexEquationLines);

        // Lower-edge counterpart, built from the lower absolute anchorage and the lower bar
        // diameter.
        Le_ActualRelativeAnchorageLength = Calculation<double>.Success(Le_ActualAbsoluteAnchorageLength.Result / LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter, $"l{"bd,rel".Sub()}", $@"\frac{{ {Le_ActualAbsoluteAnchorageLength.Symbol} }}{{ {"\\phi"} }}", $@"\frac{{ {Le_ActualAbsoluteAnchorageLength.ResStr} }}{{ {LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter.Millimeters.ToUnitValue(0, 1, "").ToLaTeX(false)} }}", x => x.ToUnitValue("\\phi"), Le_ActualAbsoluteAnchorageLength.LatexEquationLines);
    }

    /// <summary>
    /// Returns a new instance in which each argument left at default keeps the current value.
    /// Because it goes through the constructor, every derived cover, spacing and anchorage value is
    /// recomputed and the free-spacing clamp applies again. Derived properties such as the actual
    /// covers cannot be set here; they follow from the inputs.
    /// </summary>
    public ConcreteMaterial UpdateWith(
        Optional<IConcreteQuality> concreteQuality = default,
        Optional<IReinforcementQuality> longitudinalReinforcementQuality = default,
        Optional<IReinforcementQuality> shearReinforcementQuality = default,
        Optional<double> cotTheta = default,
        Optional<Length> ue_diameter = default,
        Optional<Length> le_diameter = default,
        Optional<Length> shear_diameter = default,
        Optional<Length> side_userdefinedCover = default,
        Optional<Length> ue_userdefinedFreeBarSpacing = default,
        Optional<Length> le_userdefinedFreeBarSpacing = default,
        Optional<Length> ue_userdefinedFreeLayerSpacing = default,
        Optional<Length> le_userdefinedFreeLayerSpacing = default,
        Optional<Length> aggregateSize = default,
        Optional<bool> isMinimumSpacingsEnforced = default,
        Optional<INationalAnnex> nationalAnnex = default,
        Optional<double> concreteCO2Factor = default,
        Optional<double> reinforcementCO2Factor = default,
        Optional<double> concreteCostFactor = default,
        Optional<double> reinforcementCostFactor = default,
        Optional<Length> ue_userdefinedAnchorageLength = default,
        Optional<Length> le_userdefinedAnchorageLength = default,
        Optional<bool> calculateAnchorageLengthAuto = default,
        Optional<CreepShrinkageParameters> creepShrinkageParameters = default,
        Optional<bool> isExposureClassEnforced = default,
        Optional<ExposureClassInputParameters> exposureClassInputParameters = default,
        Optional<ConcreteExposureClass> exposureClass_UpperEdge = default,
        Optional<ConcreteExposureClass> exposureClass_LowerEdge = default,
        Optional<ExposureClassOutputParameters> exposureClassUserdefParams_UpperEdge = default,
        Optional<ExposureClassOutputParameters> exposureClassUserdefParams_LowerEdge = default,
        Optional<DuctilityClass?> statedDuctilityClass = default)
    {
        // GetValue takes the supplied value when one was given and otherwise the current property,
        // so only the named arguments change.
        return new(
            concreteQuality.GetValue(ConcreteQuality),
            longitudinalReinforcementQuality.GetValue(LongitudinalReinforcementQuality),
            shearReinforcementQuality.GetValue(ShearReinforcementQuality),
            cotTheta.GetValue(CotTheta),
            ue_diameter.GetValue(Ue_Diameter),
            le_diameter.GetValue(Le_Diameter),
            shear_diameter.GetValue(Shear_Diameter),
            side_userdefinedCover.GetValue(Side_UserdefinedCover),
            ue_userdefinedFreeBarSpacing.GetValue(Ue_UserdefinedFreeBarSpacing),
            le_userdefinedFreeBarSpacing.GetValue(Le_UserdefinedFreeBarSpacing),
            ue_userdefinedFreeLayerSpacing.GetValue(Ue_UserdefinedFreeLayerSpacing),
            le_userdefinedFreeLayerSpacing.GetValue(Le_UserdefinedFreeLayerSpacing),
            aggregateSize.GetValue(AggregateSize),
            isMinimumSpacingsEnforced.GetValue(IsMinimumSpacingsEnforced),
            nationalAnnex.GetValue(NationalAnnex),
            concreteCO2Factor.GetValue(ConcreteCO2Factor),
            reinforcementCO2Factor.GetValue(ReinforcementCO2Factor),
            concreteCostFactor.GetValue(ConcreteCostFactor),
            reinforcementCostFactor.GetValue(ReinforcementCostFactor),
            ue_userdefinedAnchorageLength.GetValue(Ue_UserdefinedAnchorageLength),
            le_userdefinedAnchorageLength.GetValue(Le_UserdefinedAnchorageLength),
            calculateAnchorageLengthAuto.GetValue(CalculateAnchorageLengthAuto),
            creepShrinkageParameters.GetValue(CreepShrinkageParameters),
            isExposureClassEnforced.GetValue(IsExposureClassEnforced),
            exposureClassInputParameters.GetValue(ExposureClassInputParameters),
            exposureClass_UpperEdge.GetValue(ExposureClass_UpperEdge),
            exposureClass_LowerEdge.GetValue(ExposureClass_LowerEdge),
            exposureClassUserdefParams_UpperEdge.GetValue(ExposureClassUserdefParams_UpperEdge),
            exposureClassUserdefParams_LowerEdge.GetValue(ExposureClassUserdefParams_LowerEdge),
            statedDuctilityClass.GetValue(StatedDuctilityClass)
            );
    }

    /// <summary>
    /// Switching enforcement off first copies the currently resolved edge parameters and side cover
    /// into the user-defined fields. This keeps covers and crack limits as they were instead of
    /// reverting to older user values.
    /// </summary>
    public ConcreteMaterial WithExposureClassEnforced(bool isExposureClassEnforced)
    {
        // The copy is needed only on this transition. Switching on, or keeping the same state,
        // only sets the flag.
        if (IsExposureClassEnforced && !isExposureClassEnforced)
        {
            return UpdateWith(isExposureClassEnforced: false, exposureClassUserdefParams_UpperEdge: ExposureClassOutputParameters_UpperEdge, exposureClassUserdefParams_LowerEdge: ExposureClassOutputParameters_LowerEdge, side_userdefinedCover: Side_ActualCover);
        }

        return UpdateWith(isExposureClassEnforced: isExposureClassEnforced);
    }


    /// <summary>
    /// When false, covers, crack limits and side cover come from user-defined values. When true,
    /// they come from the Eurocode cover calculation and the exposure classes.
    /// </summary>
    [DataMember]
    public bool IsExposureClassEnforced { get; }

    [DataMember]
    public ConcreteExposureClass ExposureClass_UpperEdge { get; }

    [DataMember]
    public ConcreteExposureClass ExposureClass_LowerEdge { get; }

    [DataMember]
    public ExposureClassInputParameters ExposureClassInputParameters { get; }

    /// <summary>
    /// The upper-edge class to use. It is the lower-edge class when the edges share settings, so
    /// the stored upper class has no effect then.
    /// </summary>
    public ConcreteExposureClass ExposureClass_UpperEdgeOrShared => !ExposureClassInputParameters.UseDifferentUpperAndLower
        ? ExposureClass_LowerEdge
        : ExposureClass_UpperEdge;

    /// <summary>
    /// The resolved per-edge crack safety factor, crack width and cover. These are not serialized
    /// and are rebuilt by the constructor on every load.
    /// </summary>
    public ExposureClassOutputParameters ExposureClassOutputParameters_UpperEdge { get; }
    public ExposureClassOutputParameters ExposureClassOutputParameters_LowerEdge { get; }

    /// <summary>
    /// User-entered per-edge values, used while enforcement is off. WithExposureClassEnforced
    /// overwrites them with the resolved values when enforcement is switched off.
    /// </summary>
    [DataMember]
    public ExposureClassOutputParameters ExposureClassUserdefParams_UpperEdge { get; }
    [DataMember]
    public ExposureClassOutputParameters ExposureClassUserdefParams_LowerEdge { get; }

    [DataMember]
    public CreepShrinkageParameters CreepShrinkageParameters { get; }

    /// <summary>
    /// Per-edge diameter, cover and centre spacings derived in the constructor; not serialized.
    /// </summary>
    public ReinforcementLayoutParameters UpperEdgeReinforcementLayoutParameters { get; }
    public ReinforcementLayoutParameters LowerEdgeReinforcementLayoutParameters { get; }

    /// <summary>
    /// Derived side cover; the constructor chooses between the user value and the larger edge
    /// cover.
    /// </summary>
    public Length Side_ActualCover { get; }
    [DataMember]
    public IConcreteQuality ConcreteQuality { get; }
    [DataMember]
    public IReinforcementQuality LongitudinalReinforcementQuality { get; }
    [DataMember]
    public IReinforcementQuality ShearReinforcementQuality { get; }

    /// <summary>
    /// Ductility class entered by the user, or null. It is consulted by
    /// LongitudinalReinforcementDuctilityClass only when the reinforcement quality has none.
    /// </summary>
    [DataMember]
    public DuctilityClass? StatedDuctilityClass { get; }

    /// <summary>
    /// The reinforcement quality's own class takes precedence. The stated class fills in only when
    /// the quality reports null, and the result is null if both are.
    /// </summary>
    public DuctilityClass? LongitudinalReinforcementDuctilityClass =>
        LongitudinalReinforcementQuality.DuctilityClass ?? StatedDuctilityClass;

    [DataMember]
    public double CotTheta { get; }

    [DataMember]
    public Length Ue_Diameter { get; }

    [DataMember]
    public Length Le_Diameter { get; }
    [DataMember]
    public Length Shear_Diameter { get; }

    /// <summary>
    /// Side cover entered by the user; it takes effect only while enforcement is off.
    /// </summary>
    [DataMember]
    public Length Side_UserdefinedCover { get; }

    /// <summary>
    /// Free gap between bars, stored after being raised to at least the bar diameter.
    /// </summary>
    [DataMember]
    public Length Ue_UserdefinedFreeBarSpacing { get; }
    [DataMember]
    public Length Le_UserdefinedFreeBarSpacing { get; }

    [DataMember]
    public Length Ue_UserdefinedFreeLayerSpacing { get; }
    [DataMember]
    public Length Le_UserdefinedFreeLayerSpacing { get; }

    [DataMember]
    public Length AggregateSize { get; }

    /// <summary>
    /// When true, the user free spacings are ignored and the national annex minimums set the bar
    /// and layer spacings.
    /// </summary>
    [DataMember]
    public bool IsMinimumSpacingsEnforced { get; }

    [DataMember]
    public INationalAnnex NationalAnnex { get; }

    [DataMember]
    public double ConcreteCO2Factor { get; }

    [DataMember]
    public double ReinforcementCO2Factor { get; }

    [DataMember]
    public double ConcreteCostFactor { get; }

    [DataMember]
    public double ReinforcementCostFactor { get; }

    /// <summary>
    /// Absolute lengths. Migrate_4 converts older values that were stored as multiples of the
    /// diameter.
    /// </summary>
    [DataMember]
    public Length Ue_UserdefinedAnchorageLength { get; }
    [DataMember]
    public Length Le_UserdefinedAnchorageLength { get; }

    /// <summary>
    /// Chooses between the user anchorage lengths and the anchorage calculator.
    /// </summary>
    [DataMember]
    public bool CalculateAnchorageLengthAuto { get; }

    /// <summary>
    /// Derived anchorage expressed in bar diameters; not serialized.
    /// </summary>
    public Calculation<double> Ue_ActualRelativeAnchorageLength { get; }

    public Calculation<double> Le_ActualRelativeAnchorageLength { get; }

    public Calculation<Length> Ue_ActualAbsoluteAnchorageLength { get; }

    public Calculation<Length> Le_ActualAbsoluteAnchorageLength { get; }

    /// <summary>
    /// Cover to the main bar for a chosen edge and chosen diameters. With enforcement, it
    /// recomputes the Eurocode cover for those diameters instead of reusing the stored layout.
    /// Without it, the result is the user nominal cover plus the stirrup diameter, so 30 mm and 8
    /// mm give 38 mm.
    /// </summary>
    public Length GetRequiredBarCover(bool isUpperEdge, Length barDiameter, Length shearDiameter)
    {
        if (IsExposureClassEnforced)
        {
            // The upper edge uses the shared class unless the edges are separate; the lower edge
            // always uses its own class.
            return new EurocodeConcreteCoverCalculation(
                    NationalAnnex,
                    barDiameter,
                    shearDiameter,
                    AggregateSize,
                    isUpperEdge ? ExposureClass_UpperEdgeOrShared : ExposureClass_LowerEdge,
                    ExposureClassInputParameters)
                .RequiredBarCover;
        }
        else
        {
            // The upper user cover is used only when the upper edge is asked for and the edges are
            // separate; every other case takes the lower one.
            var cnom = (isUpperEdge && ExposureClassInputParameters.UseDifferentUpperAndLower)
                ? ExposureClassUserdefParams_UpperEdge.MinimumCover
                : ExposureClassUserdefParams_LowerEdge.MinimumCover;

            return cnom + shearDiameter; 
        }
    }

    /// <summary>
    /// Adds the CO2 and cost factors to JSON written before they existed. Like every migration
    /// here, it leaves an object untouched when its first property holds $ref. That is how Json.NET
    /// writes a repeat reference to an object already serialized elsewhere in the document.
    /// </summary>
    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["ConcreteCO2Factor"] = 200d;
            data["ReinforcementCO2Factor"] = 0.55;
            data["ConcreteCostFactor"] = 3000d;
            data["ReinforcementCostFactor"] = 9d;
        }

        return data;
    }

    /// <summary>
    /// Adds an 8 mm stirrup diameter and a 30 mm side cover. They are serialized as Length objects
    /// through the given serializer so they match the format of the other Length members.
    /// </summary>
    private static JObject Migrate_2(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["Shear_Diameter"] = JObject.FromObject(8.Millimeters(), serializer);
            data["Side_UserdefinedCover"] = JObject.FromObject(30.Millimeters(), serializer);
        }

        return data;
    }

    /// <summary>
    /// Replaces centre-to-centre spacings with free spacings; an old 56 mm spacing with 16 mm bars
    /// becomes 40 mm free. The anchorage entries are written as the bare number 50, a diameter
    /// multiple, which Migrate_4 turns into a length. The creep fields are added at top level and
    /// later moved by Migrate_4.
    /// </summary>
    private static JObject Migrate_3(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            const int defaultUltimateAnchorageLength_phi = 50;

            // The diameters are read before the old spacing keys are removed, since the new values
            // depend on both.
            var ue_diameter = serializer.Deserialize<Length>(data["Ue_Diameter"].CreateReader());
            var le_diameter = serializer.Deserialize<Length>(data["Le_Diameter"].CreateReader());

            // The new free spacing fields are filled with the old spacing minus the bar diameter
            // for each edge.
            data["Ue_UserdefinedFreeBarSpacing"] = JObject.FromObject(serializer.Deserialize<Length>(data["Ue_UserdefinedBarSpacing"].CreateReader()) - ue_diameter, serializer);
            data["Le_UserdefinedFreeBarSpacing"] = JObject.FromObject(serializer.Deserialize<Length>(data["Le_UserdefinedBarSpacing"].CreateReader()) - le_diameter, serializer);
            data["Ue_UserdefinedFreeLayerSpacing"] = JObject.FromObject(serializer.Deserialize<Length>(data["Ue_UserdefinedLayerSpacing"].CreateReader()) - ue_diameter, serializer);
            data["Le_UserdefinedFreeLayerSpacing"] = JObject.FromObject(serializer.Deserialize<Length>(data["Le_UserdefinedLayerSpacing"].CreateReader()) - le_diameter, serializer);

            data["Ue_UserdefinedAnchorageLength"] = defaultUltimateAnchorageLength_phi;
            data["Le_UserdefinedAnchorageLength"] = defaultUltimateAnchorageLength_phi;
            data["CalculateAnchorageLengthAuto"] = false;

            data.Remove("Ue_UserdefinedBarSpacing");
            data.Remove("Le_UserdefinedBarSpacing");
            data.Remove("Ue_UserdefinedLayerSpacing");
            data.Remove("Le_UserdefinedLayerSpacing");

            data["CalculateCreepShrinkageAuto"] = JToken.FromObject(false);
            data["UserdefinedCreep"] = JToken.FromObject(0d);
            data["UserdefinedShrinkage"] = JToken.FromObject(0d);
        }

        return data;
    }

    /// <summary>
    /// Converts anchorage lengths stored as diameter multiples into lengths, and groups the loose
    /// creep and exposure fields into nested objects.
    /// </summary>
    private static JObject Migrate_4(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            var ue_diameter = serializer.Deserialize<Length>(data["Ue_Diameter"].CreateReader());
            const int defaultUltimateAnchorageLength_phi = 50;

            // A numeric token is read as a multiple of the diameter, so 50 with a 16 mm bar
            // becomes 800 mm. A token that is already an object is left as it is, and a missing
            // key gets 50 diameters.
            if (data.ContainsKey("Ue_UserdefinedAnchorageLength"))
            {
                if (data["Ue_UserdefinedAnchorageLength"].Type is JTokenType.Float or JTokenType.Integer)
                {
                    var current_phi = serializer.Deserialize<double>(data["Ue_UserdefinedAnchorageLength"].CreateReader());
                    data["Ue_UserdefinedAnchorageLength"] = JToken.FromObject(current_phi * ue_diameter, serializer);
                }
            }
            else
            {
                data["Ue_UserdefinedAnchorageLength"] = JToken.FromObject(defaultUltimateAnchorageLength_phi * ue_diameter, serializer);
            }

            // The lower edge repeats the same three cases with its own diameter.
            var le_diameter = serializer.Deserialize<Length>(data["Le_Diameter"].CreateReader());

            if (data.ContainsKey("Le_UserdefinedAnchorageLength"))
            {
                if (data["Le_UserdefinedAnchorageLength"].Type is JTokenType.Float or JTokenType.Integer)
                {
                    var current_phi = serializer.Deserialize<double>(data["Le_UserdefinedAnchorageLength"].CreateReader());
                    data["Le_UserdefinedAnchorageLength"] = JToken.FromObject(current_phi * le_diameter, serializer);
                }
            }
            else
            {
                data["Le_UserdefinedAnchorageLength"] = JToken.FromObject(defaultUltimateAnchorageLength_phi * le_diameter, serializer);
            }

            // The creep keys are copied into one nested object under the nested names (T to t, T0
            // to t0, Rh to RH). The object gets a drying exposure of four sides and its own
            // Version 1, and the keys are then removed from the top level.
            var cementClass = data["CementClass"];
            var t = data["T"];
            var t0 = data["T0"];
            var RH = data["Rh"];
            var calculateCreepShrinkageAuto = data["CalculateCreepShrinkageAuto"];
            var userdefinedCreep = data["UserdefinedCreep"];
            var userdefinedShrinkage = data["UserdefinedShrinkage"];

            var creepShrinkageParameters = new JObject
            {
                ["CementClass"] = cementClass,
                ["t"] = t,
                ["t0"] = t0,
                ["RH"] = RH,
                ["CalculateCreepShrinkageAuto"] = calculateCreepShrinkageAuto,
                ["UserdefinedCreep"] = userdefinedCreep,
                ["UserdefinedShrinkage"] = userdefinedShrinkage,
                ["DryingExposed"] = JToken.FromObject(DryingExposed.FourSided),
                ["Version"] = 1
            };

            data["CreepShrinkageParameters"] = creepShrinkageParameters;

            data.Remove("CementClass");
            data.Remove("T");
            data.Remove("T0");
            data.Remove("Rh");
            data.Remove("CalculateCreepShrinkageAuto");
            data.Remove("UserdefinedCreep");
            data.Remove("UserdefinedShrinkage");

            // The exposure keys are gathered the same way into ExposureClassParameters, with
            // ConcreteLifeClass renamed to LifeClass.
            var isExposureClassEnforced = data["IsExposureClassEnforced"];
            var exposureClass = data["ExposureClass"];
            var pcKlinker = JToken.FromObject(PCKlinker.Atleast80);    //not enough information to check
            var korrosionskanslig = JToken.FromObject(Korrosionskanslig.Kanslig);    //not enough information to check
            var concreteLifeClass = data["ConcreteLifeClass"];
            // The stored ratio is clamped into the range 0.01 to 0.99, so 1.2 becomes 0.99 and 0
            // becomes 0.01.
            var maxVctEkv = serializer.Deserialize<double>(data["MaxVctEkv"].CreateReader()).Clamp(0.01, 0.99);
            var userdefinedCrackSafetyFactor = data["UserdefinedCrackSafetyFactor"];
            var userdefinedMaximumCrackWidth = data["UserdefinedMaximumCrackWidth"];

            var exposureClassParameters = new JObject
            {
                ["IsExposureClassEnforced"] = isExposureClassEnforced,
                ["ExposureClass"] = exposureClass,
                ["PCKlinker"] = pcKlinker,
                ["Korrosionskanslig"] = korrosionskanslig,
                ["LifeClass"] = concreteLifeClass,
                ["MaxVctEkv"] = maxVctEkv,
                ["UserdefinedCrackSafetyFactor"] = userdefinedCrackSafetyFactor,
                ["UserdefinedMaximumCrackWidth"] = userdefinedMaximumCrackWidth,
            };

            data["ExposureClassParameters"] = exposureClassParameters;


            data.Remove("IsExposureClassEnforced");
            data.Remove("ExposureClass");
            data.Remove("ConcreteLifeClass");
            data.Remove("MaxVctEkv");
            data.Remove("UserdefinedCrackSafetyFactor");
            data.Remove("UserdefinedMaximumCrackWidth");
        }

        return data;
    }

    /// <summary>
    /// Renames ExposureClassParameters to ExposureClassInputParameters and keeps its contents.
    /// </summary>
    private static JObject Migrate_5(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["ExposureClassInputParameters"] = data["ExposureClassParameters"];
            data.Remove("ExposureClassParameters");
        }

        return data;
    }

    /// <summary>
    /// Splits the single ReinforcementQuality into longitudinal and shear qualities, both starting
    /// from the same old value.
    /// </summary>
    private static JObject Migrate_6(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            var reinforcementQuality = serializer.Deserialize<IReinforcementQuality>(data["ReinforcementQuality"].CreateReader());
            data.Remove("ReinforcementQuality");

            // Re-serializing gives a fresh object. Its $id is removed so the copies placed under
            // the two keys carry no reference id of their own.
            var jObject = JObject.FromObject(reinforcementQuality, serializer);
            jObject.Remove("$id");

            data["LongitudinalReinforcementQuality"] = jObject;
            data["ShearReinforcementQuality"] = jObject;
        }

        return data;
    }

    /// <summary>
    /// Schema number written by the constructor.
    /// </summary>
    [DataMember]
    public int Version { get; }

    /// <summary>
    /// Moves to per-edge settings. The shared crack safety factor and crack width are paired with
    /// each old edge cover to form user-defined output parameters. The enforcement flag is copied
    /// up from the nested input parameters, and the single old exposure class is given to both
    /// edges.
    /// </summary>
    private static JObject Migrate_7(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            var safetyFactor = serializer.Deserialize<double>(data["ExposureClassInputParameters"]["UserdefinedCrackSafetyFactor"].CreateReader());
            var maxCrackWidth = serializer.Deserialize<Length>(data["ExposureClassInputParameters"]["UserdefinedMaximumCrackWidth"].CreateReader());

            var ue_userdefinedCover = serializer.Deserialize<Length>(data["Ue_UserdefinedCover"].CreateReader());
            var le_userdefinedCover = serializer.Deserialize<Length>(data["Le_UserdefinedCover"].CreateReader());

            var ue_userdefinedMaximumCrackWidth = new ExposureClassOutputParameters(safetyFactor, maxCrackWidth, ue_userdefinedCover);
            var le_userdefinedMaximumCrackWidth = new ExposureClassOutputParameters(safetyFactor, maxCrackWidth, le_userdefinedCover);

            var ue_userdefinedMaximumCrackWidth_token = JObject.FromObject(ue_userdefinedMaximumCrackWidth, serializer);
            var le_userdefinedMaximumCrackWidth_token = JObject.FromObject(le_userdefinedMaximumCrackWidth, serializer);

            // Reference ids are removed so the inserted objects carry none.
            ue_userdefinedMaximumCrackWidth_token.Remove("$id");
            le_userdefinedMaximumCrackWidth_token.Remove("$id");


            data["IsExposureClassEnforced"] = data["ExposureClassInputParameters"]["IsExposureClassEnforced"];
            data["ExposureClassUserdefParams_UpperEdge"] = ue_userdefinedMaximumCrackWidth_token;
            data["ExposureClassUserdefParams_LowerEdge"] = le_userdefinedMaximumCrackWidth_token; ;
            data["ExposureClass_UpperEdge"] = data["ExposureClassInputParameters"]["ExposureClass"];
            data["ExposureClass_LowerEdge"] = data["ExposureClassInputParameters"]["ExposureClass"];

            data.Remove("Ue_UserdefinedCover");
            data.Remove("Le_UserdefinedCover");
        }

        return data;
    }

    /// <summary>
    /// Adds StatedDuctilityClass as null, so loaded materials take their ductility class from the
    /// reinforcement quality alone.
    /// </summary>
    private static JObject Migrate_8(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["StatedDuctilityClass"] = JValue.CreateNull();
        }

        return data;
    }

    /// <summary>
    /// Shared instance built once by the private constructor. Its properties are get-only, so
    /// changes produce new instances through UpdateWith.
    /// </summary>
    public static ConcreteMaterial Default { get; } = new();
}
