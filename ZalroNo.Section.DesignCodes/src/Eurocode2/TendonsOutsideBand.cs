using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
///     Raised when tendons of differing depth are present but none falls inside the designated band,
///     meaning there is no single reinforcement depth at which Eq. (3.17) applies.
/// </summary>
public readonly record struct TendonsOutsideBand(Length BandDepth, Length NearestTendonDepth);
