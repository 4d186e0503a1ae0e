/*
 * Holds a section's axial force, two moments, the bonded strands' stresses and a function giving
 * any strand's stress in the crack.
 */
using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

[SuppressMessage("csharpsquid", "S6667", Justification = "Does not apply to primary constructor")]
public sealed record PrestressedCrackingState(
    Force N,
    Torque M_x,
    Torque M_y,
    IReadOnlyList<StrandStress> BondedStrandStresses,
    Func<StrandGeometry, Pressure> StressInTheCrackOf
)
{
}
