using ZalroNo.Licensing;
using ZalroNo.Licensing.Channel;
using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Trial;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Telemetry;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Licensing;

/// <summary>ZalroNo Section's registration of the licensing foundation.</summary>
public static class LicensingServices
{
	/// <summary>
	/// Configuration key of the floating seat backend's address. Empty leaves floating unavailable.
	/// </summary>
	public const string SeatBackendUrlKey = "Licensing:SeatBackendUrl";

	/// <summary>
	/// <c>"true"</c> makes the current license decide edits on an identified machine. Unset or
	/// <c>false</c>: edits are never blocked.
	/// </summary>
	public const string EnforceKey = "Licensing:Enforce";

	/// <summary>The sales contact for license requests.</summary>
	public const string SalesAddress = "sales@vendor.example";

	/// <summary>ZalroNo Section's identity and trial terms.</summary>
	public static readonly LicensedProduct Section = new(
		Id: "ZalroNo.Section",
		DisplayName: "ZalroNo Section",
		TrialDays: 30,
		TrialDaysWithBeamLicense: 90,
		TrialFileName: "trial.bin");

	/// <summary>
	/// The configuration shipped with the application: the seat backend's address. Added first, so
	/// the appsettings files, environment variables and command line override it.
	/// </summary>
	public static readonly IReadOnlyDictionary<string, string?> ShippedConfiguration = new Dictionary<string, string?>
	{
		[SeatBackendUrlKey] = "https://license-backend.example"
	};

	/// <summary>
	/// Registers the licensing services for the given product.
	/// </summary>
	public static IServiceCollection AddLicensing(
		this IServiceCollection services,
		LicensedProduct product)
	{
		services.AddSingleton(product);
		// Singleton: the fingerprint is taken once per container and shared by the trial store,
		// caches, seat identity and enforcement.
		services.AddSingleton<IMachineFingerprint>(
			_ => MachineFingerprint.OfThisMachine());
		services.AddSingleton<ITrialStore>(serviceProvider => new EncryptedFileTrialStore(
			fingerprint: serviceProvider.GetRequiredService<IMachineFingerprint>(),
			product: product));
		// The trial term comes from the product: 30 days for Section.
		services.AddSingleton(serviceProvider => new LocalTrialLicenseService(
			store: serviceProvider.GetRequiredService<ITrialStore>(),
			fingerprint: serviceProvider.GetRequiredService<IMachineFingerprint>(),
			terms: product.TrialTerms, timeProvider: null));

		// The trial length, settled against a qualifying license installed on this machine.
		services.AddSingleton<IQualifyingLicense>(_ => BeamLicenseOnThisMachine.Installed());
		// The installed qualifying license is looked up once, when this singleton is first
		// resolved.
		services.AddSingleton(serviceProvider => new TrialLengthAtLaunch(
			trial: serviceProvider.GetRequiredService<LocalTrialLicenseService>(),
			qualifyingLicense: serviceProvider.GetRequiredService<IQualifyingLicense>(),
			qualifyingWindow: product.TrialWindowWithBeamLicense));

		services.AddSingleton<IEntitlementCache>(serviceProvider => new EncryptedFileEntitlementCache(
			fingerprint: serviceProvider.GetRequiredService<IMachineFingerprint>()));
		services.AddSingleton<ILicenseKeyStore>(_ => new FileLicenseKeyStore());

		// Without a configured backend address floating seats are unavailable.
		services.AddSingleton<ISeatBackend>(serviceProvider =>
		{
			// Read from the built configuration at first resolution, so appsettings, PREFIX_
			// variables and the command line can replace the shipped address.
			string? baseUrl = serviceProvider.GetRequiredService<IConfiguration>()[SeatBackendUrlKey];
			// Without the trailing slash a relative path replaces the last segment: base .../api
			// plus "seats" resolves to .../seats, while .../api/ gives .../api/seats.
			return string.IsNullOrWhiteSpace(baseUrl)
				? new UnconfiguredSeatBackend()
				: new HttpSeatBackend(new HttpClient
				{
					// Normalized to a trailing slash once: site-root relative, the paths from then on.
					BaseAddress = new(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/"),
				});
		});
		// Both backend types must also implement IReleaseChannelRoute and IFeatureGrantRoute, or
		// these casts throw InvalidCastException on first resolution.
		services.AddSingleton<IReleaseChannelRoute>(serviceProvider =>
			(IReleaseChannelRoute)serviceProvider.GetRequiredService<ISeatBackend>());
		services.AddSingleton(serviceProvider => new PickedChannel(
			serviceProvider.GetRequiredService<IReleaseChannelRoute>(),
			identity: SoftIdentity,
			fingerprint: serviceProvider.GetRequiredService<IMachineFingerprint>(), null));

		services.AddSingleton<IFeatureGrantRoute>(serviceProvider =>
			(IFeatureGrantRoute)serviceProvider.GetRequiredService<ISeatBackend>());
		services.AddSingleton(serviceProvider => new GrantedFeatures(
			serviceProvider.GetRequiredService<IFeatureGrantRoute>(), product.Id,
			identity: SoftIdentity, serviceProvider.GetRequiredService<IMachineFingerprint>(), null));
		services.AddSingleton(serviceProvider => PreviewFeatureAccess.AskingTheVendor(
			serviceProvider.GetRequiredService<GrantedFeatures>()));

		services.AddSingleton(serviceProvider => new DomainAutoActivation(
			serviceProvider.GetRequiredService<ISeatBackend>(), product.Id));

		services.AddSingleton(serviceProvider => new ActivatingLicenseService(
			trial: serviceProvider.GetRequiredService<LocalTrialLicenseService>(),
			seatClientFor: licenseKey => new FloatingSeatClient(licenseKey,
				backend: serviceProvider.GetRequiredService<ISeatBackend>(),
				identity: SeatIdentity.ForThisSession(
					product: product.Id,
					fingerprint: serviceProvider.GetRequiredService<IMachineFingerprint>(),
					softIdentity: SoftIdentity),
				cache: serviceProvider.GetRequiredService<IEntitlementCache>(),
				terms: OfflineGraceTerms.Default,
				heartbeatInterval: FloatingSeatClient.DefaultHeartbeatInterval,
				timeProvider: null),
			keys: serviceProvider.GetRequiredService<ILicenseKeyStore>(),
			autoActivation: serviceProvider.GetRequiredService<DomainAutoActivation>(),
			softIdentity: SoftIdentity));
		// Both interfaces resolve to the one ActivatingLicenseService instance, so an activation
		// is seen by every license query.
		services.AddSingleton<ILicenseService>(serviceProvider =>
			serviceProvider.GetRequiredService<ActivatingLicenseService>());
		services.AddSingleton<ILicenseActivation>(serviceProvider =>
			serviceProvider.GetRequiredService<ActivatingLicenseService>());

		// Enforcement needs an identified machine and a value bool.TryParse reads as true in any
		// case; "1", "yes", empty or missing leave it off.
		services.AddSingleton(serviceProvider => new LicensingEnforcement(
			enforced: !(serviceProvider.GetRequiredService<IMachineFingerprint>()
				is UnidentifiedMachine)
			           && bool.TryParse(
				           serviceProvider.GetRequiredService<IConfiguration>()[EnforceKey],
				           out var enforced)
			           && enforced));
		// Looked at as the services are registered, before this launch starts the trial or writes
		// its settings: an install that holds neither shows no earlier use.
		bool usedBefore = File.Exists(EncryptedFileTrialStore.PathFor(product))
		                  || File.Exists(SettingsPersistenceService.SettingsFile);
		services.AddSingleton(serviceProvider => new TrialSwitchAtLaunch(
				activation: serviceProvider.GetRequiredService<ActivatingLicenseService>(),
				granted: serviceProvider.GetRequiredService<GrantedFeatures>(),
				machine: serviceProvider.GetRequiredService<IMachineFingerprint>(),
				installFirstUsedUtc: () => usedBefore
					? InstallFirstUsedUtc(serviceProvider.GetRequiredService<LocalTrialLicenseService>())
					: null,
				enforcement: serviceProvider.GetRequiredService<LicensingEnforcement>()));
		services.AddSingleton<IEditPermission>(serviceProvider =>
			new LicenseEditPermission(
				serviceProvider.GetRequiredService<ILicenseService>(),
				serviceProvider.GetRequiredService<LicensingEnforcement>()));
		services.AddSingleton(serviceProvider => new EditGate(
			serviceProvider.GetRequiredService<IEditPermission>()));

		// Singletons: every consumer shares one instance and its state.
		services.AddSingleton<LicenseStatusViewModel>();
		services.AddSingleton<LicenseRequestViewModel>();
		services.AddSingleton<LicenseDialogViewModel>();

		services.AddSingleton<SpentTrialPrompt>();
		services.AddSingleton<TrialStartedPrompt>();
		return services;
	}

	/// <summary>
	/// Starts or resumes the trial, settles its length and the trial switch, and records every
	/// mouse press or key press in any window as an interaction with the trial.
	/// </summary>
	public static void StartTrialOnUserInput(this IServiceProvider services)
	{
		var trial = services.GetRequiredService<LocalTrialLicenseService>();
		_ = services.StartTrial();

		// Class handlers cover every UIElement in every window, and handledEventsToo counts
		// presses a control already handled. Each call adds another handler, so calling this twice
		// records each press twice.
		EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewMouseDownEvent,
			new MouseButtonEventHandler((_, _) => trial.RecordInteraction()), handledEventsToo: true);
		EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.PreviewKeyDownEvent,
			new KeyEventHandler((_, _) => trial.RecordInteraction()), handledEventsToo: true);
	}

	/// <summary>
	/// Starts or resumes the trial, then settles its length and the trial switch; done when both
	/// are.
	/// </summary>
	internal static Task StartTrial(this IServiceProvider services)
	{
		services.GetRequiredService<LocalTrialLicenseService>().StartOrResumeTrialAsync();

		return Task.WhenAll(
			services.GetRequiredService<TrialLengthAtLaunch>().SettleAsync(CancellationToken.None),
			services.GetRequiredService<TrialSwitchAtLaunch>().DecideAsync(CancellationToken.None));
	}

	/// <summary>
	/// The current user: the email when there is one, else the domain account, else null.
	/// </summary>
	private static string? SoftIdentity =>
		UserContextProvider.Current.Email ?? UserContextProvider.Current.FullDomainUser;

	/// <summary>
	/// The earlier of the trial's start and the creation time of Section's settings file, if any.
	/// </summary>
	private static DateTimeOffset? InstallFirstUsedUtc(LocalTrialLicenseService trial)
	{
		var settings = SettingsPersistenceService.SettingsFile;
		// Read as UTC and given a zero offset; a missing file yields null.
		DateTimeOffset? settingsCreated = File.Exists(settings)
			? new DateTimeOffset(File.GetCreationTimeUtc(settings), TimeSpan.Zero)
			: (DateTimeOffset?)null;
		// Min skips nulls: a trial started on day 10 and settings created on day 3 give day 3;
		// only both missing gives null.
		return new[] { trial.Record?.StartedUtc, settingsCreated }.Min();
	}
}
