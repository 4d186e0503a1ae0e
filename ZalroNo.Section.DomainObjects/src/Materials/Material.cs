using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
///     The base of all materials: the stress–strain profile, the density and whether the material is meshed.
/// </summary>
public abstract record Material(StressStrainProfile StressStrainProfile, Density Density, bool IsMeshed = true) : IMaterial
{
    /// <summary>The material's stress–strain profile.</summary>
    public StressStrainProfile StressStrainProfile { get; init; } = StressStrainProfile;

    /// <summary>The material's density.</summary>
    public Density Density { get; init; } = Density;

    /// <summary>Whether the material is meshed.</summary>
    public bool IsMeshed { get; init; } = IsMeshed;

    /// <summary>
    ///     The elastic modulus, read off the stress–strain profile.
    /// </summary>
    public Pressure ElasticModulus => StressStrainProfile.ElasticModulus;
}
