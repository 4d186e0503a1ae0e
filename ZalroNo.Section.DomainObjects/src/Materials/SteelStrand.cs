using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// A prestressed <i>steel strand</i> or <i>steel tendon</i> <see cref="Material" />, carrying its
/// prestress and its makeup.
/// </summary>
public record SteelStrand : Steel
{
    public SteelStrand(StressStrainProfiles.SteelStressStrainProfile StressStrainProfile, Pressure PrestressStress, TendonMakeup Makeup)
        : base(StressStrainProfile, MeanDensity, IsMeshed: false)
    {
        this.PrestressStress = PrestressStress;
        this.Makeup = Makeup;
    }

    /// <summary>
    /// GetPrestressStrain divides this by the profile's elastic modulus, so 1000 MPa over 200 GPa
    /// gives 0.005. Left unset, it is zero, and so is the strain.
    /// </summary>
    public Pressure PrestressStress { get; init; }

    public TendonMakeup Makeup { get; init; }

    /// <summary>
    /// Gets the strain value corresponding to the current prestress stress.
    /// </summary>
    /// <remarks>The strain is calculated as the ratio of the prestress stress to the elastic modulus defined
    /// in the material's stress-strain profile.</remarks>
    /// <returns>A <see cref="double"/> representing the prestress strain of the material.</returns>
    public double GetPrestressStrain() => PrestressStress / StressStrainProfile.ElasticModulus;

    public void Deconstruct(out StressStrainProfiles.SteelStressStrainProfile StressStrainProfile, out Pressure PrestressStress, out TendonMakeup Makeup)
    {
        // The this. prefix is needed because the out parameters shadow the property names.
        StressStrainProfile = this.StressStrainProfile;
        PrestressStress = this.PrestressStress;
        Makeup = this.Makeup;
    }
}
