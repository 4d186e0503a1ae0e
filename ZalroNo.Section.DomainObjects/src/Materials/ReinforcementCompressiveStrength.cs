using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Materials;

// f_sck — the characteristic compressive strength of the reinforcing steel — and the
// arithmetic that produced it.
public sealed record ReinforcementCompressiveStrength
{
    // BBK 04 §2.5.2 — the characteristic compressive strength is taken as half the
    // characteristic tensile strength, but no more than 420 MPa.
    public const double Bbk04Cap_MPa = 420;
    /// <summary>
    /// f_sck = f_yk / 2 for cold-worked steel under the origin regulation.
    /// </summary>
    public const double ColdWorkedDivisor = 2;

    /// <summary>
    /// A null HalvedBy means f_sck equals f_yk.
    /// </summary>
    public ReinforcementCompressiveStrength(CalcValue<Pressure> Fsck, string? HalvedBy)
    {
        this.Fsck = Fsck;
        this.HalvedBy = HalvedBy;
    }

    public CalcValue<Pressure> Fsck { get; init; }

    // The clause the halving was taken under — null when the tensile strength was never halved.
    public string? HalvedBy { get; init; }

    public double Fsck_MPa => Fsck.Value.Megapascals;

    // The forming's reading of a grade for compression. See ReinforcementForming.
    public static ReinforcementCompressiveStrength For(
        ReinforcementGrade grade,
        ColdWorkedCompressionSource source) => grade.Forming.CompressiveStrength(grade.Fyk_MPa, source);

    // The strength the tensile strength already is; no halving, f_sck = f_yk.
    internal static ReinforcementCompressiveStrength Unhalved(double fyk_MPa) =>
        new(Step(Fyk(fyk_MPa), null), null);

    // Half the tensile strength, no more than the clause's cap.
    internal static ReinforcementCompressiveStrength Halved(double fyk_MPa, string clause, double? cap_MPa)
    {
        Expr halved = Fyk(fyk_MPa) / ColdWorkedDivisor;

        // A null cap skips the Min, so the halved value is used however large. Example: f_yk 500
        // gives 250, under the 420 cap. The cap only takes effect above f_yk 840; f_yk 1000 halves
        // to 500 and is cut to 420.
        Expr inner = cap_MPa is { } cap
            ? Expr.Min(halved, cap)
            : halved;

        // HalvedBy is set to the clause even when there is no cap, so it still records that
        // halving happened.
        return new ReinforcementCompressiveStrength(Step(inner, clause), clause);
    }

    /// <summary>
    /// The out parameters follow the constructor's order, so positional patterns read (Fsck,
    /// HalvedBy).
    /// </summary>
    public void Deconstruct(out CalcValue<Pressure> Fsck, out string? HalvedBy)
    {
        Fsck = this.Fsck;
        HalvedBy = this.HalvedBy;
    }

    // The characteristic yield strength, in megapascals.
    private static Var Fyk(double fyk_MPa) =>
        Expr.Var("f_yk", fyk_MPa.Megapascals(), PressureUnit.Megapascal)
        with
        {
            Label = "characteristic yield strength"
        };

    // The whole derivation under one step, tagged with the clause it was taken under.
    private static CalcValue<Pressure> Step(Expr inner, string? clause) =>
        (Expr
            .Step("f_sck", inner, "Characteristic compressive strength", UnitConversion.Megapascals) with
        {
            EurocodeRef = clause
        })
            .AsCalcValue<Pressure>();
}
