/*
 * Holds a section's ultimate-limit-state failure result: resistances, utilization and its basis,
 * optional axial, bending and strain details, and three angles that must be set at creation.
 */
using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
public sealed record UlsFailureState(UlsLoadPath LoadPath, Force N_Rd, Torque Mx_Rd, Torque My_Rd, double Utilization, UlsUtilizationBasis Basis, PureAxialResistance? AxialResistance, UltimateBendingResults? Capacity, UltimateStrainState? UltimateStrain)
{
    #nullable disable
    public required Angle LoadAzimuth { get; init; }
    public required Angle BendingAxis { get; init; }
    public required Angle FailureBendingAxis { get; init; }
    #nullable restore
    public Length? DepthNA => Capacity?.depth_NA;
    /// <summary>
    /// True only on a constant-axial load path with no bending capacity, in which case DepthNA is
    /// also null.
    /// </summary>
    public bool HasNoMomentResistanceInTheLoadsSense => LoadPath is UlsLoadPath.ConstantAxial && Capacity is null;
}
