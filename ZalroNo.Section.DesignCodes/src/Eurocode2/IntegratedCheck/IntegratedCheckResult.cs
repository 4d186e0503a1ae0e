/*
 * Carries the outcome of an integrated check: flexure, shear, torsion and interaction
 * utilizations, the governing value with its check name and pass flag.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

namespace ZalroNo.Section.DesignCodes.Eurocode2.IntegratedCheck;

/// <summary>
/// It also keeps the detailed shear, torsion, combined and detailing results beside a summary text.
/// </summary>
public record IntegratedCheckResult(
    double FlexuralUtilization,
    double ShearUtilization,
    double TorsionUtilization,
    double ShearTorsionInteraction,
    double GoverningUtilization,
    string GoverningCheck,
    bool IsPassing,
    ShearDesignResult ShearResult,
    TorsionCapacityResult TorsionResult,
    CombinedShearTorsionResult CombinedResult,
    MinimumShearReinforcementResult DetailingResult,
    string Summary);
