/*
 * Records a ductility value together with wording for who produced it and which clause cites it.
 * With no ductility class, the typed value is taken as the engineer's own and both wording fields
 * are left blank. Otherwise the wording follows the value's source. Strains are rounded to one
 * decimal and hardening ratios to two.
 */
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Projections;

namespace ZalroNo.Section.Core.Projections;

public sealed record DuctilityProvenance(double Value, string ProducedBy, string Clause, bool IsTheEngineers)
{
    /// <summary>
    /// Rounding examples: a strain of 7.54 becomes 7.5, and a ratio of 1.0849 becomes 1.08.
    /// </summary>
    const int StrainDecimals = 1;
    const int RatioDecimals = 2;

    public static DuctilityProvenance EpsilonUk(DuctilityClass? ductility, double typed, string codeReference) =>
        ductility is null ? TheEngineers(typed, StrainDecimals) : Of(ductility.EpsilonUk_Percent, ductility, codeReference, StrainDecimals);

    public static DuctilityProvenance HardeningRatio(DuctilityClass? ductility, double typed, string codeReference) =>
        ductility is null ? TheEngineers(typed, RatioDecimals) : Of(ductility.HardeningRatio, ductility, codeReference, RatioDecimals);

    /// <summary>
    /// The engineer's own values carry empty ProducedBy and Clause strings, with IsTheEngineers set
    /// to true.
    /// </summary>
    static DuctilityProvenance TheEngineers(double value, int decimals) =>
        new(Math.Round(value, decimals), ProducedBy: "", Clause: "", IsTheEngineers: true);

    static DuctilityProvenance Of(MaterialValue<double> quantity, DuctilityClass ductility, string codeReference, int decimals) =>
        quantity.Source switch
        {
            MaterialValueSource.CodeMinimum => new(Math.Round(quantity.Value, decimals), GradeWording.DuctilityShort(ductility) + " minimum", quantity.CitedIn(codeReference), false),
            MaterialValueSource.PublishedMinimum => new(Math.Round(quantity.Value, decimals), "minimum", quantity.CitedIn(codeReference), false),
            MaterialValueSource.Published => new(Math.Round(quantity.Value, decimals), "", quantity.CitedIn(codeReference), false),
            MaterialValueSource.UserSupplied => TheEngineers(Math.Round(quantity.Value, decimals), decimals),
            MaterialValueSource.Expression or MaterialValueSource.Tabulated => throw new ArgumentOutOfRangeException(nameof(quantity), quantity.Source,
                "A ductility value is a class minimum, a published minimum or the engineer's own - so there is no row wording for one the code tabulated or computed."),
        };
}
