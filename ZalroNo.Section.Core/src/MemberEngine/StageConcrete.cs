using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The concrete a stage is solved and checked with, at the age the stage starts: its characteristic
/// strength, its effective tensile strength and its modulus, all in MPa (EC2 3.1.2).
/// </summary>
/// <param name="Strength">f_ck(t).</param>
/// <param name="TensileStrength">f_ct,eff = f_ctm(t), EC2 7.3.2(2).</param>
/// <param name="Modulus">E_cm(t), EC2 Eq. 3.5.</param>
internal sealed record StageConcrete(CalcExpr Strength, CalcExpr TensileStrength, CalcExpr Modulus)
{
    /// <summary>The member's own concrete at <paramref name="age_days"/>, developed on the basis transfer
    /// was stated on.</summary>
    public static StageConcrete At(
        ConcreteGrade grade, double ecm_MPa, double s, TransferBasis transferBasis, double age_days) =>
        Of(StageStrength.ConcreteAt(grade, s, transferBasis, age_days), grade, ecm_MPa);

    /// <summary>A topping's concrete <paramref name="age_days"/> after it was cast, developed from the age
    /// alone.</summary>
    public static StageConcrete ForTopping(
        ConcreteGrade grade, IEurocode2Version version, double s, double age_days) =>
        Of(ConcreteAtAge.ByAge(s, age_days), grade, version.SecantModulus(grade).Value.Megapascals);

    private static StageConcrete Of(ConcreteAtAge concrete, ConcreteGrade grade, double ecm_MPa) => new(
        concrete.Fck(grade),
        new CalcExpr(concrete.Fctm(grade.Fctm_MPa.Value).Expr),
        new CalcExpr(concrete.Ecm(ecm_MPa).Expr));
}

/// <summary>
/// The strength the member's concrete has reached at an age on or after transfer.
/// </summary>
internal static class StageStrength
{
    /// <summary>The concrete at <paramref name="age_days"/>, with <paramref name="s"/> the cement type
    /// coefficient of EC2 Eq. 3.2.</summary>
    public static ConcreteAtAge ConcreteAt(ConcreteGrade grade, double s, TransferBasis transfer, double age_days) =>
        ConcreteAtAge.After(transfer, grade, s, age_days, null);

    /// <summary>The concrete at <paramref name="age_days"/>, for the member's cement class.</summary>
    public static ConcreteAtAge ConcreteAt(ConcreteGrade grade, CementClass cement, TransferBasis transfer, double age_days) =>
        ConcreteAt(grade, EC2Formulas.s_time_development(cement), transfer, age_days);

    /// <summary>f_ck(t) at <paramref name="age_days"/>.</summary>
    public static CalcExpr At(ConcreteGrade grade, double s, TransferBasis transfer, double age_days) =>
        ConcreteAt(grade, s, transfer, age_days).Fck(grade);
}
