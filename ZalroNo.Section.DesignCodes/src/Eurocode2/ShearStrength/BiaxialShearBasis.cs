using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>The biaxial shear-force clause governing a two-direction shear check, and its inputs.</summary>
public abstract record BiaxialShearBasis
{
    /// <summary>
    /// Private, so only the nested NoAnnexRule and WithinAnnexRatio can derive. Match therefore
    /// covers every case, and any new case needs its own Match parameter, which makes every caller
    /// handle it.
    /// </summary>
    private BiaxialShearBasis()
    {
    }

    /// <summary>Applies the function belonging to the clause this basis names.</summary>
    public abstract T Match<T>(
        Func<NoAnnexRule, T> noAnnexRule,
        Func<WithinAnnexRatio, T> withinAnnexRatio);

    /// <summary>The check's clause basis (<c>NA.6.2.2(1)</c>), or none.</summary>
    public static BiaxialShearBasis? Of(ShearDemands demands) => demands.Match<BiaxialShearBasis?>(
        _ => null,
        _ => new NoAnnexRule(),
        within => new WithinAnnexRatio(within.Ratio, within.Limit),
        _ => null);

    /// <summary>Each direction is checked at its own full, uncombined design shear force (<c>NA.6.2.2(1)</c>).</summary>
    public sealed record NoAnnexRule : BiaxialShearBasis
    {
        /// <inheritdoc />
        public override T Match<T>(Func<NoAnnexRule, T> noAnnexRule, Func<WithinAnnexRatio, T> withinAnnexRatio) =>
            noAnnexRule(this);
    }

    /// <summary>
    /// Each direction is checked at its own design shear force (<c>NA.6.2.2(1)</c>), the ratio of the smaller to the
    /// larger design shear force being within the annex's limit.
    /// </summary>
    public sealed record WithinAnnexRatio(double Ratio, double Limit) : BiaxialShearBasis
    {
        /// <summary>The ratio of the smaller to the larger design shear force.</summary>
        public double Ratio { get; init; } = Ratio;

        /// <summary>The limit the <see cref="Ratio" /> is held against.</summary>
        public double Limit { get; init; } = Limit;

        /// <inheritdoc />
        public override T Match<T>(Func<NoAnnexRule, T> noAnnexRule, Func<WithinAnnexRatio, T> withinAnnexRatio) =>
            withinAnnexRatio(this);
    }
}
