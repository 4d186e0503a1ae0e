/*
 * Pairs one strand with its current stress and its stress at zero concrete strain.
 */
using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.Analysis;
[SuppressMessage("csharpsquid", "S6667", Justification = "Does not apply to primary constructor")]
public readonly record struct StrandStress(StrandGeometry Strand, Pressure Stress, Pressure StressAtZeroConcreteStrain)
{
    /// <summary>
    /// Current stress minus the zero-strain stress, e.g. 1100 MPa and 1000 MPa give 100 MPa.
    /// </summary>
    public Pressure ChangeFromZeroConcreteStrain => Stress - StressAtZeroConcreteStrain;
};
