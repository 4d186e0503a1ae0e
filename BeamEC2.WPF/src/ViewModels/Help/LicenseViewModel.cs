/*
 * Lets the user register, view and remove a license key, and keeps the screen in step with the
 * stored and verified state. On construction it shows the saved key and the cached entitlement at
 * once, then checks the key again in the background. Activation checks a typed key and, if it is
 * found, saves the key and the entitlement. Each lookup has three outcomes (found, unknown,
 * unreachable), and each outcome sets Status, sometimes IsError, and Entitlement, from which
 * IsLicensed, StatusLabel and ValidUntil are derived.
 */
using System.Reactive;
using System.Windows;
using BeamEC2.WPF.Licensing;
using ReactiveUI;
using Serilog;
using Telemetry = ZalroNo.Telemetry.Telemetry;

namespace BeamEC2.WPF.ViewModels.Help;

public class LicenseViewModel : ViewModelBase
{
    private string? _keyInput;
    private string? _status;
    private bool _isError;
    private LicenseEntitlement? _entitlement;

    public LicenseViewModel() : base("License")
    {
        // The command is enabled only while the typed text normalizes to a key, which is why
        // ActivateAsync can take the normalized result with the null-forgiving operator.
        ActivateCommand = ReactiveCommand.CreateFromTask(ActivateAsync,
            this.WhenAnyValue(x => x.KeyInput, key => LicenseKeys.Normalize(key) is not null));
        // Subscribing to ThrownExceptions logs a failed activation instead of letting ReactiveUI
        // rethrow it.
        ActivateCommand.ThrownExceptions.Subscribe(ex => Log.Error(ex, "License activation failed"));

        // Remove and copy follow IsLicensed, which updates only because the Entitlement setter
        // raises its change explicitly.
        RemoveCommand = ReactiveCommand.Create(Remove,
            this.WhenAnyValue(x => x.IsLicensed));

        CopyKeyCommand = ReactiveCommand.Create(() => Clipboard.SetText(Entitlement!.LicenseKey),
            this.WhenAnyValue(x => x.IsLicensed));

        // Show whatever was already verified. A signed entitlement only
        // expires, it never becomes invalid: if the server cannot be reached,
        // the saved one keeps working until it ends.
        var savedKey = LicenseStore.ReadKey();
        // With no saved key there is nothing to verify, so no lookup is started.
        if (savedKey is null)
        {
            Status = "No license is registered on this computer.";
            return;
        }

        KeyInput = savedKey;
        var cached = LicenseStore.ReadCache();
        Entitlement = cached?.Entitlement;
        Status = cached is null ? "Verifying..." : LastVerified(cached.VerifiedAt);

        // Not awaited: the constructor returns with the cached state shown, and the lookup result
        // replaces that state when it completes.
        RefreshSavedAsync(savedKey, cached);
    }

    public ReactiveCommand<Unit, Unit> ActivateCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyKeyCommand { get; }

    public string? KeyInput
    {
        get => _keyInput;
        set => this.RaiseAndSetIfChanged(ref _keyInput, value);
    }

    public string? Status
    {
        get => _status;
        private set
        {
            this.RaiseAndSetIfChanged(ref _status, value);
            // Every new message clears the error flag, so error paths must set IsError after
            // setting Status.
            IsError = false;
        }
    }

    public bool IsError
    {
        get => _isError;
        private set => this.RaiseAndSetIfChanged(ref _isError, value);
    }

    public LicenseEntitlement? Entitlement
    {
        get => _entitlement;
        private set
        {
            this.RaiseAndSetIfChanged(ref _entitlement, value);
            this.RaisePropertyChanged(nameof(IsLicensed));
            this.RaisePropertyChanged(nameof(ValidUntil));
            this.RaisePropertyChanged(nameof(StatusLabel));
        }
    }

    public bool IsLicensed => Entitlement is not null;

    public string StatusLabel => Entitlement?.Expiry < DateTimeOffset.Now ? "Expired" : "Active";

    public string? ValidUntil
    {
        get
        {
            if (Entitlement is null) return null;
            // Ceiling rounds part days up: 2.3 days left shows "3 days", and 1.2 days past gives
            // -1, which shows "expired".
            var days = (int)Math.Ceiling((Entitlement.Expiry - DateTimeOffset.Now).TotalDays);
            return $"{Entitlement.Expiry:d MMMM yyyy} ({(days < 0 ? "expired" : $"{days} days")})";
        }
    }

    public string SupportEmail => "support@vendor.example";

    private void Remove()
    {
        LicenseStore.Delete();
        Entitlement = null;
        KeyInput = null;
        Status = "No license is registered on this computer.";
        Telemetry.TrackEvent("License.Removed");
    }

    private async Task ActivateAsync()
    {
        var key = LicenseKeys.Normalize(KeyInput)!;
        Status = "Verifying...";

        switch (await LicenseLookup.FetchAsync(key))
        {
            case LicenseLookupResult.Found found:
                LicenseStore.WriteKey(key);
                Remember(found.Entitlement);
                Telemetry.TrackEvent("License.Activated", new Dictionary<string, string>
                {
                    ["Customer"] = found.Entitlement.Customer,
                    ["Product"] = found.Entitlement.Product
                });
                break;

            // The key is not saved, and any entitlement already shown is kept.
            case LicenseLookupResult.Unknown:
                Status = $"Key not recognised. Compare it with the key in your order, or write to {SupportEmail}.";
                IsError = true;
                break;

            // No error flag is set and nothing is stored, so the user can simply retry.
            case LicenseLookupResult.Unreachable:
                Status = "Could not reach ZalroNo to verify the key. Check the connection and try again.";
                break;
        }
    }

    private async Task RefreshSavedAsync(string key, CachedEntitlement? cached)
    {
        switch (await LicenseLookup.FetchAsync(key))
        {
            case LicenseLookupResult.Found found:
                Remember(found.Entitlement);
                break;

            // Clears the shown entitlement but leaves the stored key and cache in place, so the
            // next start looks the key up again.
            case LicenseLookupResult.Unknown:
                Entitlement = null;
                Status = $"The key {key} saved on this computer is no longer recognised. Contact {SupportEmail}.";
                IsError = true;
                break;

            // The cached entitlement loaded in the constructor stays shown.
            case LicenseLookupResult.Unreachable:
                Status = cached is null
                    ? "Could not reach ZalroNo to verify the saved key. Try again when online."
                    : $"Could not reach ZalroNo. {LastVerified(cached.VerifiedAt)}";
                break;
        }
    }

    private void Remember(LicenseEntitlement entitlement)
    {
        // One timestamp serves both the cache and the status text, so the two agree.
        var now = DateTimeOffset.Now;
        LicenseStore.WriteCache(new CachedEntitlement(entitlement, now));
        Entitlement = entitlement;
        Status = LastVerified(now);
    }

    /// <summary>
    /// The same calendar date shows only the time, as in "Verified today 14:05."; any other date
    /// shows the full date and time.
    /// </summary>
    private static string LastVerified(DateTimeOffset at) =>
        at.Date == DateTimeOffset.Now.Date
            ? $"Verified today {at:HH:mm}."
            : $"Verified {at:yyyy-MM-dd HH:mm}.";
}
