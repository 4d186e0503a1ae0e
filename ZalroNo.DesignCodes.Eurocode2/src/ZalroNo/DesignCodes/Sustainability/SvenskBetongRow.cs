using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.DesignCodes.Sustainability;

/// <summary>
/// One row of the Svensk Betong CO₂ table: a concrete application with its
/// strength class and CO₂ values per m³ for each climate-adaptation level.
/// </summary>
public sealed record SvenskBetongRow
{
    /// <summary>
    /// Identifies the table row. Two rows can share one strength class, so use this value, not
    /// StrengthClass, as the key.
    /// </summary>
    public required SvenskBetongApplicationRow Id { get; init; }

    public required SvenskBetongConstructionType ConstructionType { get; init; }

    /// <summary>
    /// Free-text construction description kept as it stands, alongside the typed ConstructionType.
    /// </summary>
    public required string Konstruktion { get; init; }

    /// <summary>Exposure classes string, semicolon-joined.</summary>
    public required string ExposureClasses { get; init; }

    /// <summary>
    /// Also used by the Boverket lookup. A class outside C20/25 to C60/75 has no Boverket value to
    /// compare with.
    /// </summary>
    public required ConcreteStrengthClass StrengthClass { get; init; }

    /// <summary>Weight VCT-ekv (kg).</summary>
    public required double VctEkv { get; init; }

    /// <summary>
    /// Flag only. The Niva values are returned unchanged whether or not it is set.
    /// </summary>
    public bool HighLevelsRegulatoryLimited { get; init; }

    /// <summary>kg CO₂e/m³ för branschreferens.</summary>
    public required double BranschReferens { get; init; }
    /// <summary>kg CO₂e/m³ för klimatanpassad nivå 1.</summary>
    public required double Niva1 { get; init; }
    /// <summary>kg CO₂e/m³ för klimatanpassad nivå 2.</summary>
    public required double Niva2 { get; init; }
    /// <summary>kg CO₂e/m³ för klimatanpassad nivå 3.</summary>
    public required double Niva3 { get; init; }
    /// <summary>kg CO₂e/m³ för klimatanpassad nivå 4.</summary>
    public required double Niva4 { get; init; }

    /// <summary>CO₂ per m³ at the given climate-adaptation level.</summary>
    public double Co2PerM3(SvenskBetongLevel level) => level switch
    {
        SvenskBetongLevel.BranschReferens => BranschReferens,
        SvenskBetongLevel.Niva1 => Niva1,
        SvenskBetongLevel.Niva2 => Niva2,
        SvenskBetongLevel.Niva3 => Niva3,
        SvenskBetongLevel.Niva4 => Niva4,
        _ => throw new ArgumentOutOfRangeException(nameof(level), level, null),
    };
}
