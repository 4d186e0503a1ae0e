using System.Diagnostics.CodeAnalysis;

using ZalroNo.Section.DomainObjects.StressStrainProfiles;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A <i>steel</i> <see cref="Material" />, carrying its
/// <see cref="StressStrainProfiles.SteelStressStrainProfile" />.
/// </summary>
public record Steel : Material
{
    public static UnitsNet.Density MeanDensity { get; } = UnitsNet.Density.FromKilogramsPerCubicMeter( 7850 );

    public Steel( SteelStressStrainProfile StressStrainProfile,
        UnitsNet.Density Density, bool IsMeshed = true ) : base( StressStrainProfile, Density, IsMeshed )
    {
        // The hiding property keeps the profile typed as SteelStressStrainProfile. The base is
        // handed the same instance, so both views refer to it.
        this.StressStrainProfile = StressStrainProfile;
    }

    /// <summary>
    /// The stress-strain relation, as the steel's own profile type.
    /// </summary>
    public new SteelStressStrainProfile StressStrainProfile { get; }
}
