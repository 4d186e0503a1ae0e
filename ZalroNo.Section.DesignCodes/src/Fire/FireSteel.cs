using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Steel strengths used under fire.
/// </summary>
public abstract record FireSteel
{
    /// <summary>
    /// The private constructor keeps the steel kinds limited to these nested records.
    /// </summary>
    private FireSteel()
    {
    }

    /// <summary>
    /// Gets the steel values for a prestress grade.
    /// </summary>
    /// <param name="grade">Grade.</param>
    /// <returns>Steel record.</returns>
    public static FireSteel For(PrestressingSteelGrade grade)
    {
        var f_pk = Pressure.FromMegapascals(grade.Fpk_MPa);
        var f_p01k = Pressure.FromMegapascals(grade.Fp01k_MPa);

        // Bar and strand carry the same two strengths, so only the record type tells them apart.
        return grade.IsBar
            ? new PrestressingBar(f_pk, f_p01k)
            : new Prestressing(f_pk, f_p01k);
    }

    /// <summary>
    /// Reinforcing steel.
    /// </summary>
    public sealed record Reinforcing(Pressure f_yk) : FireSteel;

    /// <summary>
    /// Prestressing steel.
    /// </summary>
    public sealed record Prestressing(Pressure f_pk, Pressure f_p01k) : FireSteel;

    /// <summary>
    /// Prestressing bar steel.
    /// </summary>
    public sealed record PrestressingBar(Pressure f_pk, Pressure f_p01k) : FireSteel;
}
