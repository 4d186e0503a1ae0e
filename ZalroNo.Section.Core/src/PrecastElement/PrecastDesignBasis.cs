using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The design code state a new precast element project starts from.
/// </summary>
public static class PrecastDesignBasis
{
    /// <summary>
    /// The state a new element project starts from: the Swedish national annex, at its
    /// default version.
    /// </summary>
    public static DesignCodeState NewProject { get; } = DesignCodeState.Empty with
    {
        NationalAnnexCode = "se",
        NationalAnnexVersionCode = DesignCodeOptions.NationalAnnexes
            .Single(annex => annex.CountryCode == "se").DefaultVersion.VersionCode
    };
}
