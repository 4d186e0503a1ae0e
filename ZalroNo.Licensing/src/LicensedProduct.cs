using ZalroNo.Licensing.Trial;

namespace ZalroNo.Licensing;

/// <summary>
/// Describes a product that supports paid licensing, together with its trial settings.
/// </summary>
public sealed record LicensedProduct(
    string Id,
    string DisplayName,
    int TrialDays,
    int TrialDaysWithBeamLicense,
    string TrialFileName
)
{
    /// <summary>
    /// Trial window when a beam license is held, sized to <see cref="TrialDaysWithBeamLicense"/>.
    /// </summary>
    public TimeSpan TrialWindowWithBeamLicense => TimeSpan.FromDays(TrialDaysWithBeamLicense);

    /// <summary>
    /// Product-scoped TrialTerms: the shared defaults, with <see cref="TrialTerms.CalendarWindow"/>
    /// sized to <see cref="TrialDays"/>.
    /// </summary>
    public TrialTerms TrialTerms =>
        TrialTerms.Default with { CalendarWindow = TimeSpan.FromDays(TrialDays) };
}
