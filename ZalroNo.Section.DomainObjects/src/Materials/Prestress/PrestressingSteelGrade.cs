namespace ZalroNo.Section.DomainObjects.Materials.Prestress;

/// <summary>
/// A strand or bar grade as a library publishes it.
/// </summary>
/// <remarks>
/// Everything here is a code value: <c>Ap</c>, <c>fpd</c> and the stress-strain parameters
/// are section- and environment-specific, so they live on the <i>tendon</i>
/// (<see cref="StrandTendon"/> / <see cref="BarTendon"/>) and the resolved
/// <see cref="SteelStrand"/> / <see cref="SteelBar"/> — never here in the grade.
/// </remarks>
public sealed record PrestressingSteelGrade(
    string Name,
    double Fpk_MPa,
    double Fp01k_MPa,
    double Ep_GPa,
    double Euk,
    PrestressingSteelProduct Product )
{
    /// <summary>
    /// Whether the grade is a <b>bar</b> — <see cref="PrestressingSteelProduct.Bar"/> —
    /// rather than a strand.
    /// </summary>
    public bool IsBar => Product is PrestressingSteelProduct.Bar;
}
