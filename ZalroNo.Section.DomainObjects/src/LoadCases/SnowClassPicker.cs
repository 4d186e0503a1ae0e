using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// Maps a country code onto the subset of <see cref="SnowClass"/> choices valid
/// for that country's national annex.
///
/// The code is normalised through <see cref="NationalAnnexCodes.Canonical"/>.
/// </summary>
public static class SnowClassPicker
{
    /// <summary>
    /// Resolves the snow-load drop-down options appropriate for the given country.
    /// Throws when the country has no snow NA registered.
    /// </summary>
    public static IReadOnlyList<SnowClass> PickableFor(string countryCode) =>
        NationalAnnexCodes.Canonical(countryCode) switch
        {
            "se" => [SnowClass.SnowZone1, SnowClass.SnowZone2, SnowClass.SnowZone3Plus],
            "no" or "fi" => [SnowClass.SnowNordic],
            "eu" or "dk" => [SnowClass.SnowAbove1000m, SnowClass.SnowBelow1000m],
            _ => throw NationalAnnexCodes.Unknown(countryCode),
        };

    /// <summary>
    /// First element of <see cref="PickableFor"/> — the default selection for the country.
    /// </summary>
    public static SnowClass DefaultFor(string countryCode) =>
        PickableFor(countryCode)[0];
}
