/*
 * Turns one check's result into the ordered calculation steps of its decision panel.
 * GetCalculationSteps switches on the check type, matches result.Popup against the result type
 * that check produces, and hands it either to a dedicated step builder or to PopupBuilder.Build
 * with a heading and, for some checks, off-chain or leading expressions. When the popup is null or
 * of another type, the arm gives no steps. The SLS concrete and steel stress arms also need a
 * governing load case. The section state and the convention are read once and shared by the arms
 * that need them.
 */
using System.Collections.Generic;
using System.Linq;
using ZalroNo.UI.Models;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using static ZalroNo.Section.DesignCodes.Fire.FireAxisDistanceResult;
using static ZalroNo.Section.DesignCodes.EN1168.HollowCoreFireThicknessResult;
using ZalroNo.Section.DesignCodes.EN1168;
using static ZalroNo.Section.DesignCodes.Eurocode2.Detailing.LinkDirections;
using ZalroNo.Section.Core.Services.Popups;
using Path = System.IO.Path;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    /// <summary>The decision-panel content for one check: the same derivation the report prints.</summary>
    private List<CalculationStep> GetCalculationSteps(DesignCheckBasis basis, RichResults rich, DesignCheckType checkType,
        DesignCheckResult result, LoadCombinationState? governingLoadCase)
    {
        // The section state feeds the shear arm, the slab check that picks per-metre units for
        // concrete stress, and the steel stress derivation.
        var state = basis.State;
        // Read once here and used only by the shear arm, alongside whether the state has biaxial
        // ULS shear.
        var convention = Convention;

        // The first matching arm wins, so each guarded arm must stay above the plain arm for the
        // same check type. For example, DetailingStirrups with a by-direction result that checked
        // two directions gets a "Governing shear direction" step before its build. With one
        // checked direction, it falls through to the shared "Utilisation" arm.
        // ShearAsLimitSlabMode and LedgeNibLinks always give no steps. For
        // PrestressBrittleFailure, a withheld figure puts an informational "Method E" step first.
        // With a null popup, it can show only the disclosure's detail note.
        IEnumerable<CalculationStep> items = checkType switch
        {
            DesignCheckType.UlsBending => GetBendingCalculationSteps(result, governingLoadCase,
                                                                  result.Popup as BendingDesignResult,
                                                                  basis.AxisLetters),
            DesignCheckType.UlsShear => result.Popup is ShearDesignResult shear && rich.GoverningShearAxis is { } axis
                ? GetShearCalculationSteps(shear, axis, state.HasBiaxialUlsShear(), convention)
                : [],
            DesignCheckType.UlsTorsion => result.Popup is TorsionDesignResult torsion
                ? GetTorsionCalculationSteps(torsion)
                : [],
            DesignCheckType.UlsShearTorsionInteraction => result.Popup is { } interaction
                                                           ? interaction switch
                                                           {
                                                               CombinedShearTorsionResult smeared => GetShearTorsionInteractionCalculationSteps(smeared, basis.DesignCode.Version.TorsionClauses),
                                                               ShearTorsionNeglectGateResult gate => GetTorsionNeglectedGateCalculationSteps(gate),
                                                               _ => [],
                                                           }
                                                           : [],
            DesignCheckType.UlsTorsionLinks => result.Popup is TorsionLinksResult links
                                                ? GetTorsionLinksCalculationSteps(links, basis.DesignCode.Version.TorsionClauses)
                                                : [],
            DesignCheckType.SlsConcreteStress => governingLoadCase is not null && result.Popup is SlsConcreteStressResult stress
                ? GetConcreteStressCalculationSteps(governingLoadCase, stress,
                                                    StressBasisFor(basis, governingLoadCase.Id),
                                                    PerMetreUnits.For(state.IsSlab))
                : [],
            DesignCheckType.SlsConcreteStressQuasiPermanent
                => governingLoadCase is not null && result.Popup is SlsConcreteStressResult stress
                ? GetConcreteStressQuasiPermanentCalculationSteps(governingLoadCase, stress,
                                                                  StressBasisFor(basis, governingLoadCase.Id),
                                                                  PerMetreUnits.For(state.IsSlab),
                                                                  result.NonLinearCreepFactor,
                                                                  result.SectionAtLoading)
                : [],
            DesignCheckType.SlsSteelStress when result.Popup is BarAnchorageStressResult anchorage
                => PopupBuilder.Build(anchorage, "Utilisation"),
            DesignCheckType.SlsSteelStress => governingLoadCase is not null
                                           && result.Popup is SlsSteelStressResult stress
                ? GetSteelStressCalculationSteps(state, governingLoadCase, stress,
                                                 StressBasisFor(basis, governingLoadCase.Id))
                : [],
            DesignCheckType.SlsCrackWidth when result.Popup is BarAnchorageStressResult anchorage
                => PopupBuilder.Build(anchorage, "Utilisation"),
            DesignCheckType.SlsCrackWidth => GetCrackWidthCalculationSteps(result, basis, rich),
            DesignCheckType.DetailingReinforcement => result.Popup is ReinforcementLimitsResult limits
                ? PopupBuilder.Build(limits, "Governing utilisation", includeInputs: false)
                : [],
            DesignCheckType.DetailingCover => GetDetailingCalculationSteps(checkType, basis),
            DesignCheckType.DetailingStirrups when result.Popup is StirrupsProvidedResult { Directions: ByDirection { Checked.Count: > 1 } byDirection }
                => [new CalculationStep("Governing shear direction", byDirection.GoverningShearLatex),
                    .. PopupBuilder.Build(result.Popup, "Utilisation")],
            DesignCheckType.MaximumWedgeAngle or DesignCheckType.DetailingStirrups or DesignCheckType.QuasiPermanentStress
                or DesignCheckType.WestergaardThinPlate or DesignCheckType.MaximumStrutSlenderness
                => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation"),
            DesignCheckType.PrestressTransferConcrete => result.Popup switch
            {
                TransferConcreteStressResult transfer => transfer.Reading switch
                {
                    StressReading.Walked walker
                        => [.. PopupBuilder.InputSteps(transfer.Utilization.Denominator, "Inputs"),
                            .. PopupBuilder.InputSteps(walker.SectionInputs, walker.SectionHeading),
                            .. PopupBuilder.Build(transfer, "Utilisation ratio", includeInputs: false, leading: walker.Equilibrium)],
                    StressReading.Staged or StressReading.Stated
                        => PopupBuilder.Build(transfer, "Utilisation ratio"),
                },
                { } other => PopupBuilder.Build(other, "Utilisation ratio"),
                null => [],
            },
            DesignCheckType.InitialCrackWidth or DesignCheckType.ShearReinforcement or DesignCheckType.TransverseRebarAtContact
                or DesignCheckType.ShearTensionFlange or DesignCheckType.ChordBar
               => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.PrestressDecompression => result.Popup is null
                ? []
                : [.. PopupBuilder.Build(result.Popup, "Utilisation ratio"),
                   .. CrackWidthLimitBesideDecompression(basis)],
            DesignCheckType.MinimumReinforcementCrackControl or DesignCheckType.SlsMinReinforcementCrackControl => result.Popup is SlsMinReinforcementCrackControlResult minimum
                ? PopupBuilder.Build(minimum, "Utilisation ratio", offChain: [minimum.As_min.Expr])
                : [],
            DesignCheckType.PrestressBrittleFailure => result.Popup switch
            {
                BrittleFailureResult annexB when result.Standing.WithholdsFigure
                    => [new CalculationStep("Method E, for information", "",
                                            "Not required here: method B is met, so this derivation decides nothing.", true),
                        .. PopupBuilder.Build(annexB, "Utilisation ratio", offChain: [annexB.ReducedTendonArea])],
                BrittleFailureResult hyperstatic
                    => PopupBuilder.Build(hyperstatic, "Utilisation ratio", offChain: [hyperstatic.ReducedTendonArea]),
                null when result.Standing.WithholdsFigure
                    => result.Disclosure?.DetailNote is { } notHyperstatic
                        ? [new CalculationStep(notHyperstatic, "", null, true)]
                        : [],
                _ => [],
            },
            DesignCheckType.UlsInterfaceShear => result.Popup is InterfaceShearResult iface
                ? PopupBuilder.Build(iface, "Utilisation ratio")
                : [],
            DesignCheckType.UlsLongitudinalChordAdequacy =>
                result.Popup switch
                {
                    LongitudinalChordAdequacyResult chord => GetLongitudinalChordCalculationSteps(chord),
                    StrainPlaneChordResult plane => GetLongitudinalChordCalculationSteps(plane),
                    _ => [],
                },
            DesignCheckType.ShortTermLoadSequence or DesignCheckType.MaximumRebarDiameter
                or DesignCheckType.AnchorageLength or DesignCheckType.PrestressFlangeGeometry
                or DesignCheckType.DetailingBarSpacing
                or DesignCheckType.DetailingSlabMaxSpacing or DesignCheckType.DetailingTendonSpacing or DesignCheckType.DetailingLinkMandrel
                or DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce or DesignCheckType.SlsPrestressTendonStress
                or DesignCheckType.SlsRestraintCrackWidth or DesignCheckType.SlsSkinReinforcement
                or DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.HollowCoreSpallingAtRelease or DesignCheckType.HollowCoreFilledCores
                or DesignCheckType.FireShearAtSupport or DesignCheckType.FireSolidSlabThickness
                or DesignCheckType.MemberCrackedState or DesignCheckType.MemberEndAnchorage or DesignCheckType.MemberTopFibreTension or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes
                or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LinksNearASupport
                or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease
                => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.ShearAsLimitSlabMode or DesignCheckType.LedgeNibLinks => [],
            DesignCheckType.ReinforcedWebFlangeShear or DesignCheckType.UlsWebFlangeShear => result.Popup switch
            {
                ReinforcedWebFlangeShearResult rwf
                    => PopupBuilder.Build(rwf, "Utilisation ratio", offChain: [rwf.ExemptionLimit.Expr], leading: [rwf.ExemptionLimit.Expr]),
                { } other => PopupBuilder.Build(other, "Utilisation ratio"),
                null => [],
            },
            DesignCheckType.BondReductions => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.HollowCoreFireThickness or DesignCheckType.FireSlabThickness => result.Popup is HollowCoreFireThicknessResult hollowCore
                ? PopupBuilder.Build(hollowCore, "Utilisation ratio",
                                     offChain: [.. hollowCore.LimitChecks.Select(l => l.Limit)])
                : [],
            DesignCheckType.FireMechanicalBasicRule or DesignCheckType.FireMechanicalConservativeRule
                or DesignCheckType.FireThermalBasicRule or DesignCheckType.FireThermalShearBase
                or DesignCheckType.FireThermalShearWithLinks
                or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.FireColumn or DesignCheckType.FireWall
                => result.Popup is FireAxisDistanceResult fire
                    ? PopupBuilder.Build(fire, "Utilisation ratio",
                                         offChain: [.. fire.LimitChecks.SelectMany(l => new Expr[] { l.Subject, l.Limit })])
                    : [],
            DesignCheckType.LocalBuckling => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.PrestressTransferTension => result.Popup is null
                ? []
                : PopupBuilder.Build(result.Popup, "Tensile stress over tensile strength"),
            DesignCheckType.PrestressAnchorageZone => result.Popup is null
                ? []
                : PopupBuilder.Build(result.Popup, "Tensile stress over tensile strength"),
            DesignCheckType.ChordAdequacy => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.MemberLedgeTie or DesignCheckType.LedgeTie => result.Popup is LedgeTieResult tie
                ? PopupBuilder.Build(tie, "Utilisation ratio", offChain: [tie.StrutInclination])
                : [],
            DesignCheckType.MemberGravityBearing
                or DesignCheckType.MemberLateralStability
                or DesignCheckType.MemberScreedBearingSafety
                or DesignCheckType.MemberRafterLateralStability
                or DesignCheckType.MemberColumnStability
                or DesignCheckType.MemberWindGirtStrength
                or DesignCheckType.MemberWindGirtDeflection
                or DesignCheckType.MemberBlockingFaceFixity
                or DesignCheckType.MemberThermalExpansion
                => result.Popup is null ? [] : PopupBuilder.Build(result.Popup, "Utilisation ratio"),
            DesignCheckType.BeamLateralStability => result.Popup is BeamLateralStabilityResult beam
                ? PopupBuilder.Build(beam, "Utilisation ratio",
                                     offChain: beam.Imperfection is { } imperfection ? [imperfection] : null)
                : [],
            DesignCheckType.MemberSideBearingSeat or DesignCheckType.MemberBearingLength or DesignCheckType.LedgeSlabBearing
                => result.Popup is BearingLengthResult bearingSeat ? PopupBuilder.Build(bearingSeat, "Utilisation ratio", offChain: [bearingSeat.RelativeStress]) : [],
        };

        // The arms produce arrays, collection expressions and PopupBuilder sequences. Spreading
        // them into a new list gives the caller one concrete List whichever arm ran.
        return [.. items];
    }
}
