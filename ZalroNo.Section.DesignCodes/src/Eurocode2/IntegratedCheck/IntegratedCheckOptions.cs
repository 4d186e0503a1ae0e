/*
 * Bundles the inputs for an integrated Eurocode 2 section check, where only concrete strength and
 * torque distribution must be given.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Section;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.IntegratedCheck;

/// <summary>
/// Regime, CotTheta and TransverseReinforcement default to null, detailing checks default to on,
/// and exposure class defaults to X0.
/// </summary>
public record IntegratedCheckOptions(
    Pressure CharacteristicConcreteStrength,
    TorqueDistribution TorqueDistribution,
    CrackedUncrackedRegime? Regime = null,
    double? CotTheta = null,
    bool IncludeDetailingChecks = true,
    ExposureClass ExposureClass = ExposureClass.X0,
    TransverseReinforcementConfig? TransverseReinforcement = null);
