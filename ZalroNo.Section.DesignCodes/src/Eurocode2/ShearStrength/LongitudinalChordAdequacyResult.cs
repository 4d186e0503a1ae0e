using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using static ZalroNo.Section.DesignCodes.Checks.RatioCheck;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Tension chord result plus an optional compression chord, which counts only when its ratio is
/// nonzero or its capacity positive.
/// </summary>
public sealed record LongitudinalChordAdequacyResult(
    CalcValue<Force> ChordDemand,
    CalcValue<Force> ChordCapacity,
    ChordAddends Addends,
    Length Z,
    Area A_sl,
    ZalroNo.Section.DesignCodes.Checks.RatioCheck Utilization,
    CompressionChordCheck CompressionChord) : IPopupDesignResult
{

    // A compression chord with a zero ratio and no capacity is treated as absent.
    private CompressionChordCheck RatedCompressionChord =>
        CompressionChord is { } chord && !(chord.Utilization.Ratio == 0d && ((Force)chord.Capacity).Newtons <= 0d) ? chord : null;

    // With a compression chord rated, the tension chord (null) and the compression chord are compared and the larger ratio governs.
    private Checks.GoverningRatio<CompressionChordCheck> BothChords =>
        RatedCompressionChord is { } compressionChord
            ? MaxOf<CompressionChordCheck>([null, compressionChord], chord =>
                chord is not null
                    ? Expr.Step("η_c", chord.Utilization.Eta.Inner, "Compression chord", UnitConversion.Dimensionless) with { Display = RatioDisplay.None }
                    : Expr.Step("η_t", Utilization.Eta.Inner, "Tension chord", UnitConversion.Dimensionless) with { Display = RatioDisplay.None })
            : null;

    /// <summary>
    /// Without a rated compression chord, the tension chord's own expression is reported.
    /// </summary>
    public NamedExpr UtilizationExpr => BothChords?.Eta ?? Utilization.Eta;

    Expr IPopupDesignResult.UtilizationExpr => UtilizationExpr;
    public double UtilizationRatio => BothChords?.Ratio ?? Utilization.Ratio;
    /// <summary>
    /// A ratio of exactly 1.0 still passes.
    /// </summary>
    public bool IsPassing => UtilizationRatio <= 1.0;

    // Null when the tension chord governs.
    private CompressionChordCheck GoverningCompressionChord => BothChords?.Governing;

    /// <summary>
    /// Also true for the OppositeTheStrands disposition, even when no compression chord is rated or
    /// the tension chord has the larger ratio.
    /// </summary>
    public bool CompressionChordGoverns => GoverningCompressionChord != null || Addends is ChordAddends.OppositeTheStrands;
    public bool CompressionChordGovernsInTension => GoverningCompressionChord is { InTension: true };
    /// <summary>
    /// Falls back to the tension chord capacity whenever no rated compression chord governs.
    /// </summary>
    public CalcValue<Force> GoverningCapacity => GoverningCompressionChord?.Capacity ?? ChordCapacity;

    // Only the off-peak and capped dispositions carry a shear term with an additional tensile force.
    public Force? AdditionalTensileForce => Addends switch
    {
        ChordAddends.OffPeak off => off.Shear.AdditionalTensileForce,
        ChordAddends.CappedAlongTheMember capped => capped.Shear.AdditionalTensileForce,
        ChordAddends.AtPeakMoment or ChordAddends.TorsionAlone or ChordAddends.OppositeTheStrands => null,
    };
}
