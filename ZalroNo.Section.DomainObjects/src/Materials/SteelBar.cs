using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A <i>steel bar</i> <see cref="Material" />: a <see cref="Steel" /> at the mean density of steel,
/// not meshed.
/// </summary>
public record SteelBar : Steel
{
    /// <summary>
    /// Bars take no density or meshing choice: they always use MeanDensity and are never meshed.
    /// </summary>
    public SteelBar( StressStrainProfiles.SteelStressStrainProfile StressStrainProfile ) : base(StressStrainProfile, MeanDensity, IsMeshed: false)
    {
    }
}
