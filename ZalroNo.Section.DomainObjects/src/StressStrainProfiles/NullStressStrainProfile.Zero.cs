using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

public partial class NullStressStrainProfile
{
    /// <summary>
    /// No stress at any strain, and no stiffness.
    /// </summary>
    private NullStressStrainProfile()
        : base([-1.0, 1.0], [Pressure.Zero, Pressure.Zero], Pressure.Zero)
    {
    }
}
