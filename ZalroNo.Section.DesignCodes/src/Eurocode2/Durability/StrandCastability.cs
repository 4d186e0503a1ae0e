using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using System;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

/// <summary>
/// Whether a strand of a given size may be placed at a producer's cover: its
/// own pre-tensioned bond cover (EN 1992-1-1 Table 4.2) is checked against the
/// deepest cover the producer can give it.
/// </summary>
public abstract record StrandCastability
{
    /// <summary>
    /// A private constructor keeps the cases to the three nested records, so Match below covers
    /// every outcome.
    /// </summary>
    private StrandCastability()
    {
    }

    /// <summary>
    /// The strand's required cover is met at the deepest placement.
    /// </summary>
    /// <param name="Demanded">The nominal cover the strand requires.</param>
    /// <param name="PlacedAt">
    /// The cover the strand is placed at — the standard cover, or `Demanded`
    /// where that is larger.
    /// </param>
    public sealed record Castable(Length Demanded, Length PlacedAt) : StrandCastability;

    /// <summary>
    /// The strand's required cover is more than the deepest placement gives.
    /// </summary>
    public sealed record NotCastable(Length Demanded, Length Deepest) : StrandCastability;

    /// <summary>
    /// The national annex does not model the durability cover for this case,
    /// so the strand is not verified.
    /// </summary>
    public sealed record NotVerified(string Reason) : StrandCastability;

    /// <summary>
    /// The switch has no default arm. Any other subtype would throw SwitchExpressionException here.
    /// </summary>
    public T Match<T>(
        Func<Castable, T> castable,
        Func<NotCastable, T> notCastable,
        Func<NotVerified, T> notVerified) => this switch
    {
        Castable c => castable(c),
        NotCastable n => notCastable(n),
        NotVerified v => notVerified(v),
    };

    public static StrandCastability Of(
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        Length strandDiameter,
        Length standardCover,
        Length deepestCover,
        IEurocode2NationalAnnex nationalAnnex)
    {
        if (strandDiameter <= Length.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(strandDiameter), strandDiameter,
                "A strand has a diameter; EC2 Table 4.2's bond cover is measured on it.");
        }

        // Equal covers are accepted, because only a deepest cover strictly below the standard one
        // is rejected.
        if (deepestCover < standardCover)
        {
            throw new ArgumentOutOfRangeException(nameof(deepestCover), deepestCover,
                $"A producer's deepest strand placement ({deepestCover}) is at or below their " +
                $"standard one ({standardCover}); raising a strand cannot give it less cover. " +
                "The two are stated the wrong way round.");
        }

        // The annex is asked about prestressing steel before any cover is computed. An unmodelled
        // case therefore never reaches the calculator, and the throwing arm below relies on that.
        if (nationalAnnex.GetMinimumCoverDurability(
            exposureClass, durability, SteelType.Prestressing) is CoverDurability.NotModelled unmodelled)
        {
            return new NotVerified(unmodelled.Reason);
        }

        // The strand's own bond cover, checked at the deepest placement.
        CoverAdequacyResult strandEvaluation = CoverAdequacyCalculator.Compute(
            deepestCover,
            exposureClass,
            durability,
            new CoverBond.Prestressing(PrestressBondCover.ForPreTensionedStrand(strandDiameter)),
            nationalAnnex);

        // The required cover is read before the verdict, so both the Castable and NotCastable
        // outcomes report it.
        Length demanded = strandEvaluation.C_nom_required.Value;

        // PlacedAt is the larger of demanded and standard cover. Demanded 35 mm with standard 30
        // mm places the strand at 35 mm. Demanded 25 mm places it at 30 mm.
        return strandEvaluation.Verdict.Match<StrandCastability>(
            adequate: () => new Castable(demanded, demanded > standardCover ? demanded : standardCover),
            inadequate: () => new NotCastable(demanded, deepestCover),

            // NotModelled is returned above, so this arm is not reached.
            notVerified: () => throw new InvalidOperationException(
                $"CoverAdequacyCalculator returned NotVerified for a single {exposureClass} strand " +
                $"under '{nationalAnnex.Name}', which only ComputeGoverning can produce. The NotModelled check above is the one door to that outcome and it did not fire."));
    }
}
