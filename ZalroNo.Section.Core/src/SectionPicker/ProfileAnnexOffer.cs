using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The offer to read a profile under its own country's national annex when the section is designed
/// under another: what the sheet says about it, the action that rides on the message, the annex
/// that action applies, and the key a dismissal is remembered by.
/// </summary>
public sealed record ProfileAnnexOffer
{
    public required string Message { get; init; }

    public required string ActionLabel { get; init; }

    public required NationalAnnexOption Annex { get; init; }

    public required string DismissalKey { get; init; }

    /// <summary>The offer for the highlighted profile, or <see langword="null"/> when there is none to make.</summary>
    /// <remarks>
    /// The subject is the section as it stands rather than the highlight, so it follows the profile
    /// the results are based on and not the profile next hovered.
    /// </remarks>
    public static ProfileAnnexOffer? ForCurrentSection(GeometryState section, DesignCodeState designCode)
    {
        ArgumentNullException.ThrowIfNull(designCode);

        var cited = GeometryOriginStandings.CitedProfile(section);
        if (cited is null) return null;

        // A profile whose country the chosen annex already governs needs no offer.
        if (ProfileCountries.IsGovernedBy(cited.Country, designCode.NationalAnnexCode)) return null;

        // The profile's country is looked up by its annex code. A country missing from the options
        // yields null.
        var countryCode = ProfileCountries.NationalAnnexCode(cited.Country);
        var annex = DesignCodeOptions.NationalAnnexes
            .FirstOrDefault(a => a.CountryCode == countryCode);

        // A country without an annex, or whose annex is not available yet, has nothing to offer.
        if (annex is null || annex.IsComingSoon) return null;

        // First throws unless the design code's annex code is among the options. The governing
        // annex must always be listed.
        var governing = DesignCodeOptions.NationalAnnexes.First(a => a.CountryCode == designCode.NationalAnnexCode);

        // The dismissal key pairs the profile's annex country with the governing annex, for
        // example "A|B". A dismissal therefore holds only for that pair, and changing just the
        // annex version keeps it dismissed.
        return new ProfileAnnexOffer
        {
            Message = SectionPickerCopy.ProducerCountryAnnexOffer(
                cited.Designation,
                ProfileCountries.DisplayName(cited.Country),
                governing.ReferenceIn(designCode.NationalAnnexVersionCode)),
            ActionLabel = SectionPickerCopy.UseCountryAnnex(ProfileCountries.Adjective(cited.Country)),
            Annex = annex,
            DismissalKey = $"{countryCode}|{designCode.NationalAnnexCode}",
        };
    }

    /// <summary>
    /// The design code with the offered annex and its default version in place of the current ones.
    /// </summary>
    public DesignCodeState AppliedTo(DesignCodeState designCode) => designCode with
    {
        NationalAnnexCode = Annex.CountryCode,
        NationalAnnexVersionCode = Annex.DefaultVersion?.VersionCode,
    };
}
