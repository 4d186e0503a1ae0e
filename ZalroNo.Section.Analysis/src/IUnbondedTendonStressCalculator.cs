using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Calculates the ultimate stress in an unbonded post-tensioning tendon from empirical equations.
/// </summary>
public interface IUnbondedTendonStressCalculator
{
    /// <summary>
    /// A unique identifier for this calculation method.
    /// </summary>
    string MethodName { get; }

    /// <summary>
    /// The code reference or basis for this method (for reporting).
    /// </summary>
    string CodeReference { get; }

    /// <summary>
    /// Calculates the ultimate stress in the unbonded tendon.
    /// </summary>
    /// <param name="initialPrestress">The effective tendon stress immediately before bonding.
    /// Units: Pressure</param>
    /// <param name="unbondedStrand">The unbonded post-tensioning strand.</param>
    /// <param name="section">The prestressed section owning the unbonded tendon.</param>
    /// <returns>The ultimate stress in the unbonded tendon.
    /// Units: Pressure</returns>
    UnitsNet.Pressure CalculateUltimateStress(
        UnitsNet.Pressure initialPrestress,
        CPGeom unbondedStrand,
        PrestressedSection section);
}
