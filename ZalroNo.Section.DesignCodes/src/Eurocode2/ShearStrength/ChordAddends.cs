using ZalroNo.Section.DesignCodes.Loads;
using System.Numerics;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Represents the different combinations of shear forces and torsion moments that add to the chord forces
/// of a reinforced concrete element.
/// </summary>
public abstract record ChordAddends
{
    /// <summary>
    /// The private constructor means only the records nested here can derive from ChordAddends, so
    /// these five cases are the whole set and a switch over them can treat them as exhaustive. A
    /// new load situation has to be added as another nested record, and every such switch must be
    /// updated with it. Record equality also compares the runtime type, so an OffPeak and an
    /// AtPeakMoment holding the same Shear and Torsion are never equal.
    /// </summary>
    private ChordAddends()
    { }

    /// <summary>
    /// Chord values in the situation where the torsion is off peak
    /// </summary>
    /// <param name="Shear">Shear design result</param>
    /// <param name="Torsion">Torsion that adds to the chord forces</param>
    public sealed record OffPeak(ShearDesignResult Shear, ChordTorsion Torsion) : ChordAddends;

    /// <summary>
    /// Chord values at the peak moment
    /// </summary>
    /// <param name="Shear">Shear design result</param>
    /// <param name="Torsion">Torsion that adds to the chord forces</param>
    public sealed record AtPeakMoment(ShearDesignResult Shear, ChordTorsion Torsion) : ChordAddends;

    /// <summary>
    /// Chord values where the torsion acts alone
    /// </summary>
    /// <param name="Shear">Shear design result</param>
    /// <param name="Torsion">Torsion that adds to the chord forces</param>
    public sealed record TorsionAlone(ShearDesignResult Shear, ChordTorsion Torsion) : ChordAddends;

    /// <summary>
    /// Chord values on the side opposite the strands
    /// </summary>
    /// <param name="Shear">Shear design result</param>
    /// <param name="Torsion">Torsion that adds to the chord forces</param>
    public sealed record OppositeTheStrands(ShearDesignResult Shear, ChordTorsion Torsion) : ChordAddends;

    /// <summary>
    /// Chord values capped along the member by a peak moment
    /// </summary>
    /// <param name="Shear">Shear design result</param>
    /// <param name="Torsion">Torsion that adds to the chord forces</param>
    /// <param name="Peak">Peak that caps the chord force</param>
    public sealed record CappedAlongTheMember(ShearDesignResult Shear, ChordTorsion Torsion, ChordPeak Peak) : ChordAddends;
}

/// <summary>
/// Maximum magnitude the chord can take for a load case
/// </summary>
/// <param name="Peak">Which load case passes as maximum</param>
/// <param name="Z">Lever arm</param>
public sealed record ChordPeak(MomentPeak Peak, Length Z);

/// <summary>
/// Torsional case for a chord
/// </summary>
/// <param name="T_Ed">Magnitude of torsion</param>
/// <param name="Capacity">Capacity calculation to increase chord efforts</param>
public sealed record ChordTorsion(Torque T_Ed, Torsion.TorsionCapacityResult Capacity);
