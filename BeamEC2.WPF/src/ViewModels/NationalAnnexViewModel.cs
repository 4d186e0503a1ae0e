/*
 * Holds a national-annex choice (country name, country code and annex) as three optional read-only
 * values.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;

namespace BeamEC2.WPF.ViewModels;

public class NationalAnnexViewModel(string? country = null, string? countryCode = null, INationalAnnex? nationalAnnex = null)
{
    public string? Country { get; } = country;
    public string? CountryCode { get; } = countryCode;
    public INationalAnnex? NationalAnnex { get; } = nationalAnnex;
}
