using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Trial;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// Decided once a launch: takes up the saved key (or the domain's license), then turns licensing
/// enforcement on for this session when the vendor has switched the trial on for this user, or
/// when this install shows no earlier use. It only ever turns enforcement on.
/// </summary>
public sealed class TrialSwitchAtLaunch(
    ActivatingLicenseService activation,
    GrantedFeatures granted,
    IMachineFingerprint machine,
    Func<DateTimeOffset?> installFirstUsedUtc,
    LicensingEnforcement enforcement)
{
    /// <summary>The granted feature name that switches the trial on.</summary>
    public const string TrialSwitchFeature = "Trial";

    public async Task DecideAsync(CancellationToken cancellationToken)
    {
        await activation.ResumeSavedKeyAsync(cancellationToken).ConfigureAwait(false);
        await activation.AutoActivateAsync(cancellationToken).ConfigureAwait(false);

        // A machine that cannot be told apart cannot hold a trial of its own.
        if (machine is UnidentifiedMachine || enforcement.Enforced)
        {
            return;
        }

        var grants = await granted.RefreshAsync(cancellationToken).ConfigureAwait(false);
        if (grants?.Contains(TrialSwitchFeature) == true || installFirstUsedUtc() is null)
        {
            enforcement.TurnOnForThisSession();
        }
    }
}
