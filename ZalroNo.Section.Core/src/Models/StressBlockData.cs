/*
 * Stress block given by type, peak stress and depth, with optional curve points or linear fibre
 * profile, both null by default.
 */
namespace ZalroNo.Section.Core.Models;

public record StressBlockData(
    StressBlockType Type,
    double MaxStress_MPa,
    double BlockDepth_mm,
    IReadOnlyList<(double Position, double Stress)>? CurvePoints = null,
    LinearStressProfile? Profile = null);

public record LinearStressProfile(
    double TopFiberStress_MPa,
    double BottomFiberStress_MPa);
