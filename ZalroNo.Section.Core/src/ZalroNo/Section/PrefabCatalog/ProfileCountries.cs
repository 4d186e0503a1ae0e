using System;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// Each switch lists only Sweden and Norway. A new ProfileCountry value throws at runtime until
/// every switch gains an arm for it.
/// </summary>
public static class ProfileCountries
{
	/// <summary>The name a specifier reads, never the two-letter code.</summary>
	public static string DisplayName(ProfileCountry country) => country switch
	{
		ProfileCountry.Sweden => "Sweden",
		ProfileCountry.Norway => "Norway",
	};

	/// <summary>
	/// The adjective a sentence takes for the country.
	/// </summary>
	public static string Adjective(ProfileCountry country) => country switch
	{
		ProfileCountry.Sweden => "Swedish",
		ProfileCountry.Norway => "Norwegian",
	};

	/// <summary>
	/// The two-letter Eurocode national-annex code this country's catalogue is endorsed by.
	/// </summary>
	public static string NationalAnnexCode(ProfileCountry country) => country switch
	{
		ProfileCountry.Sweden => "se",
		ProfileCountry.Norway => "no",
	};

	/// <summary>
	/// Whether a value authored for this country's catalogue travels in the requested national
	/// annex, compared case-insensitively.
	/// </summary>
	public static bool IsGovernedBy(ProfileCountry country, string nationalAnnexCode) =>
		string.Equals(NationalAnnexCode(country), nationalAnnexCode, StringComparison.OrdinalIgnoreCase);
}
