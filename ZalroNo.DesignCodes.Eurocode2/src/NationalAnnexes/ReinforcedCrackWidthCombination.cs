using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>The load combination that a serviceability crack-width calculation uses.
/// <para>
/// A national annex may allow the quasi-permanent combination to be used in every exposure class,
/// in place of the combination the exposure class otherwise selects.
/// </para>
/// </summary>
public abstract record ReinforcedCrackWidthCombination
{
    /// <summary>
    /// Sealing the hierarchy here means Match only ever sees QuasiPermanent or
    /// FrequentAndQuasiPermanent.
    /// </summary>
    private ReinforcedCrackWidthCombination() { }

    public T Match<T>(Func<QuasiPermanent, T> quasiPermanent, Func<FrequentAndQuasiPermanent, T> frequentAndQuasiPermanent)
    {
        // Any case added to this hierarchy must also gain a Match parameter and an arm here, or it
        // falls through to the throw.
        return this switch
        {
            QuasiPermanent q => quasiPermanent(q),
            FrequentAndQuasiPermanent f => frequentAndQuasiPermanent(f),
            _ => throw new UnreachableException(),
        };
    }

    /// <summary>The quasi-permanent combination is used in every exposure class.</summary>
    public sealed record QuasiPermanent : ReinforcedCrackWidthCombination
    {
        /// <summary>
        /// Each case has no data, so a single shared Instance is enough, and the private
        /// constructor keeps it the only one.
        /// </summary>
        private QuasiPermanent() { }

        public static QuasiPermanent Instance { get; } = new();
    }

    /// <summary>The frequent combination where the exposure class calls for it and the
    /// quasi-permanent combination elsewhere.</summary>
    public sealed record FrequentAndQuasiPermanent : ReinforcedCrackWidthCombination
    {
        private FrequentAndQuasiPermanent() { }

        public static FrequentAndQuasiPermanent Instance { get; } = new();
    }

    /// <summary>The quasi-permanent combination in every exposure class.</summary>
    public static ExposureTable<ReinforcedCrackWidthCombination> QuasiPermanentInEveryClass { get; } =
        new()
        {
            X0 = QuasiPermanent.Instance,
            XC1 = QuasiPermanent.Instance,
            XC2 = QuasiPermanent.Instance,
            XC3 = QuasiPermanent.Instance,
            XC4 = QuasiPermanent.Instance,
            XD1 = QuasiPermanent.Instance,
            XD2 = QuasiPermanent.Instance,
            XD3 = QuasiPermanent.Instance,
            XS1 = QuasiPermanent.Instance,
            XS2 = QuasiPermanent.Instance,
            XS3 = QuasiPermanent.Instance,
        };
}
