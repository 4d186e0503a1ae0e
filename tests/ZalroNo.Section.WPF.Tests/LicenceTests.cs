using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;
using SeatBackend;
using ZalroNo.Licensing;
using ZalroNo.Licensing.Trial;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Telemetry;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Telemetry;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalroNo.Section.WPF.Tests;

public class LicenceTests
{
    /// <summary>
    /// A key typed into the licence dialog is taken to the seat backend Licensing:SeatBackendUrl names
    /// (here one on this machine that admits no one), or to none when no address is set; refused, it is
    /// neither kept nor saved and stays in the box.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AKeyTheSeatBackendRefusesIsNotActivated(bool backendOnThisMachine)
    {
        using var backend = new RefusingSeatBackendServer();
        using var app = backendOnThisMachine ? new SectionApp($"--Licensing:SeatBackendUrl={backend.Address}") : new SectionApp();
        var dialog = app.Get<LicenseDialogViewModel>();
        dialog.LicenseKey = " ABCDE-FGHJK ";

        await dialog.ActivateCommand.Execute();

        Assert.Equal(backendOnThisMachine ? ["/api/seat/checkout"] : [], backend.Requested);
        Assert.StartsWith("This key is not valid for ZalroNo Section", dialog.Message);
        Assert.Null(dialog.ActivatedKey);
        Assert.Equal(" ABCDE-FGHJK ", dialog.LicenseKey);
        Assert.Null(app.Get<ILicenseKeyStore>().Read());
        Assert.IsNotType<LicenseState.Licensed>(app.Get<ILicenseService>().CurrentState);
    }

    /// <summary>
    /// With licensing enforced, the local trial lets an edit through; a trial past both its 30 days and its
    /// 10 hours of use (here 31 days and 11 hours) makes the project read-only, and the edit gate refuses the edit.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task TheTrialLetsEditsThroughUntilItHasEnded(bool ended)
    {
        using var app = new SectionApp("--Licensing:Enforce=true");
        SectionApp.DeleteUserFile(EncryptedFileTrialStore.PathFor(app.Get<LicensedProduct>()));
        if (ended)
        {
            var now = DateTimeOffset.UtcNow;
            app.Get<ITrialStore>().Save(new TrialRecord(app.Get<IMachineFingerprint>().Current, now.AddDays(-31), TimeSpan.FromHours(11), now, null));
        }
        var refusals = new List<string>();
        using var heard = app.Get<EditGate>().Refusals.Subscribe(r => refusals.Add(r.Reason));
        var store = app.Get<StateStore>();

        var state = await app.Get<LocalTrialLicenseService>().StartOrResumeTrialAsync();
        SettingsTests.SettingsPage(app).NationalAnnexChoice.SelectedKey = "se";

        Assert.Equal(ended, state is LicenseState.ReadOnly);
        // A new project starts on the European annex.
        Assert.Equal(ended ? "eu" : "se", store.CurrentState.DesignCode.NationalAnnexCode);
        Assert.Equal(ended ? ["A license is needed to edit."] : [], refusals);
    }

    /// <summary>
    /// Started as App starts it, a first launch in a per-user folder with no trial record and no settings file turns
    /// licensing enforcement on (the settings this launch writes do not count as earlier use), and once its trial has
    /// ended on the trial's clock (30 days and 10 hours of use) the edit gate refuses an edit. With settings left by an
    /// earlier launch, enforcement stays off.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AFirstLaunchEnforcesItsTrial(bool usedBefore)
    {
        SectionApp.DeleteUserFile(EncryptedFileTrialStore.PathFor(LicensingServices.Section));
        SectionApp.DeleteUserFile(SettingsPersistenceService.SettingsFile);
        if (usedBefore)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPersistenceService.SettingsFile)!);
            File.WriteAllText(SettingsPersistenceService.SettingsFile, "{}");
        }
        var clock = new FakeTimeProvider(DateTimeOffset.UtcNow);
        using var app = new SectionApp(services => services.AddSingleton(sp => new LocalTrialLicenseService(
            sp.GetRequiredService<ITrialStore>(), sp.GetRequiredService<IMachineFingerprint>(), LicensingServices.Section.TrialTerms, clock)));

        // As App: the settings loaded and wired, a new project, the first run recorded (its settings reach the disk), the trial.
        app.Get<SettingsPersistenceService>().LoadAndWire();
        LaunchSeed.Apply(app.Host.Services);
        FirstRunTelemetry.EmitOnce(app.Get<IAppSettingsService>(), app.Get<ITelemetryService>(), "1.0.0");
        SpinWait.SpinUntil(() => File.Exists(SettingsPersistenceService.SettingsFile) &&
                                 File.ReadAllText(SettingsPersistenceService.SettingsFile).Contains("\"HasCompletedFirstRun\": true"), 5000);
        await app.Host.Services.StartTrial();
        Assert.Equal(!usedBefore, app.Get<LicensingEnforcement>().Enforced);

        var trial = app.Get<LocalTrialLicenseService>();
        for (var minute = 0; minute < 600; minute++)
        {
            trial.RecordInteraction();
            clock.Advance(TimeSpan.FromMinutes(1));
        }
        clock.Advance(TimeSpan.FromDays(30));
        var refusals = new List<string>();
        using var heard = app.Get<EditGate>().Refusals.Subscribe(r => refusals.Add(r.Reason));
        // The settings file read at launch moved new projects to the Swedish annex.
        SettingsTests.SettingsPage(app).NationalAnnexChoice.SelectedKey = "eu";

        Assert.IsType<LicenseState.ReadOnly>(trial.CurrentState);
        Assert.Equal(usedBefore ? "eu" : "se", app.Get<StateStore>().CurrentState.DesignCode.NationalAnnexCode);
        Assert.Equal(usedBefore ? [] : ["A license is needed to edit."], refusals);
    }

    /// <summary>Without a connection string built in, telemetry stays off.</summary>
    [Fact]
    public void TelemetryStaysOffWithoutAConnectionString()
    {
        using var app = new SectionApp();

        Assert.IsType<NullTelemetryService>(app.Get<ITelemetryService>());
    }
}
