/*
 * Builds a three-point straight line through the origin with slope Ec, which is exposed only
 * through the Create factory.
 */
using UnitsNet;

using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Linear concrete profile with <c>Ec</c> slope, defined symmetrically between strains
/// of -0.001 and 0.001.
/// </summary>
[DebuggerStepThrough]
public class ConcreteLinearProfile : StressStrainProfile
{
    private ConcreteLinearProfile(
        List<double> strains,
        List<Pressure> stresses)
        : base(strains, stresses)
    { }

    public static ConcreteLinearProfile Create(Pressure elasticModulus)
    {
        List<double> strains = new(3);
        // SetCount must come before AsSpan, since the span covers only Count items; writing
        // through the span fills the list without any Add calls.
        CollectionsMarshal.SetCount(strains, 3);
        var strainsSpan = CollectionsMarshal.AsSpan(strains);
        strainsSpan[0] = -0.001;
        strainsSpan[1] = 0.0;
        strainsSpan[2] = 0.001;
        List<Pressure> stresses = new(3);
        CollectionsMarshal.SetCount(stresses, 3);
        var stressesSpan = CollectionsMarshal.AsSpan(stresses);
        // With Ec = 30 GPa, the end points are -30 MPa and 30 MPa.
        stressesSpan[0] = -0.001 * elasticModulus;
        stressesSpan[1] = Pressure.Zero;
        stressesSpan[2] = 0.001 * elasticModulus;

        return new ConcreteLinearProfile(strains, stresses);
    }
}
