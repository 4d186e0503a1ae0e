namespace ZalroNo.Section.Analysis;

using UnitsNet;
using UnitsNet.Units;

/// <summary>
/// An immutable snapshot for <see cref="ForceMemos"/> equality, the operation's caller owns
/// these values and may mutate them after the call, so the key is a copy rather than a
/// reference to them.
/// </summary>
/// <remarks>
/// Stores the exact bit pattern rather than rounding to a displayed precision, so distinct
/// inputs never collide and the stored result is always the true solution to its own inputs.
/// A stored <c>12 kN</c> reads back as <c>12 kN</c>, because the value's bits are kept unchanged; arithmetic on the input does not, and is where exactness is lost.
/// </remarks>
/// <param name="N">The axial force applied to the section.</param>
/// <param name="NUnit">The unit scale in which <paramref name="N"/> is expressed.</param>
/// <param name="Mx">
/// The bending moment about the section's global X axis.
/// </param>
/// <param name="MxUnit">The unit scale in which <paramref name="Mx"/> is expressed.</param>
/// <param name="My">
/// The bending moment about the section's global Y axis.
/// </param>
/// <param name="MyUnit">The unit scale in which <paramref name="My"/> is expressed.</param>
public readonly record struct ExactActions(
    long N,
    ForceUnit NUnit,
    long Mx,
    TorqueUnit MxUnit,
    long My,
    TorqueUnit MyUnit)
{
    /// <summary>
    /// The key compares bits, not numbers, and keeps each unit apart. So 12 kN and 12000 N give
    /// different keys, as do 0.0 and -0.0. A NaN equals only a NaN with the same bit pattern.
    /// </summary>
    public static ExactActions Of(Force N, Torque Mx, Torque My) =>
        new(
            BitConverter.DoubleToInt64Bits(N.Value),
            N.Unit,
            BitConverter.DoubleToInt64Bits(Mx.Value),
            Mx.Unit,
            BitConverter.DoubleToInt64Bits(My.Value),
            My.Unit);
}
