using UnitsNet;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using Force = UnitsNet.Force;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>The combined term <c>|V_Ed| / V_Rd,c</c> of Eq. 6.31. Its existence means shear is
/// being carried — <see cref="For"/> builds it when <see cref="ShearDemands.Carries"/> says so
/// and returns null otherwise, "carried as V_Ed = 0" expressed instead as "absent".</summary>
public sealed record Eq631ShearTerm
{
    public CalcValue<Force> V_Ed { get; }
    public CalcValue<Force> V_Rdc { get; }

    public Eq631ShearTerm(CalcValue<Force> V_Ed, CalcValue<Force> V_Rdc)
    {
        // Negative shear is rejected because the gate adds V_Ed/V_Rd,c without taking its
        // magnitude. Zero passes here, though For returns null when ShearDemands reports no shear
        // carried.
        if (V_Ed.Value < Force.Zero) throw new ArgumentOutOfRangeException(
            nameof(V_Ed), V_Ed.Value, "Eq. 6.31 reads the shear magnitude; build V_Ed through ShearDemands, which takes it.");
        (this.V_Ed, this.V_Rdc) = (V_Ed, V_Rdc);
    }

    /// <returns>The term, or null when <see cref="ShearDemands.Carries"/> reports that
    /// <paramref name="V_Ed"/> carries no shear.</returns>
    public static Eq631ShearTerm? For(CalcValue<Force> V_Ed, CalcValue<Force> V_Rdc) =>
        ShearDemands.Carries(V_Ed) ? new(V_Ed, V_Rdc) : null;
}
