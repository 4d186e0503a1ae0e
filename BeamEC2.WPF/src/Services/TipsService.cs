/*
 * Loads tips once from an embedded JSON resource, then reads a persisted enabled flag from the
 * Akavache user-account cache and, if it is set, shows a random tip on the main thread and rotates
 * to another every 30 seconds. IsVisible is derived from the enabled flag and the current tip
 * together. Manual dismissals are counted per tip id in memory, and a tip dismissed twice is left
 * out until EnableTips clears the counts. When no tip qualifies, the current tip is cleared and
 * rotation stops. DisableAllTips and EnableTips change the flag in memory first, then persist it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Akavache;
using BeamEC2.WPF.Models;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace BeamEC2.WPF.Services;

/// <summary>
/// Provides tips and helpful information to users in the Beam WPF client.
/// </summary>
public class TipsService : ReactiveObject, IEnableLogger
{
	private const string TipsEnabledKey = "UserPreferences.TipsEnabled";
	private const int TipRotationIntervalSeconds = 30;

	private readonly List<Tip> _allTips;
	private readonly Random _random;
	/// <summary>
	/// Keyed by tip id; the value is how many times that tip was dismissed through ShowNextTip this
	/// session, and a value of 2 excludes it.
	/// </summary>
	private readonly Dictionary<int, int> _sessionDismissalCounts;
	private IDisposable? _timerSubscription;

	public TipsService()
	{
		_allTips = new List<Tip>();
		_random = new Random();
		_sessionDismissalCounts = new Dictionary<int, int>();

		// Initialize properties
		AreTipsEnabled = true;

		// Load tips from embedded resource
		LoadTips();

		// Set up property observables
		this.WhenAnyValue(
			x => x.AreTipsEnabled,
			x => x.CurrentTip,
			(enabled, tip) => enabled && tip != null
		).ToPropertyEx(this, x => x.IsVisible);

		// Load settings and start tip cycle
		Observable.FromAsync(async () =>
		{
			// A failed read is treated as enabled, so tips still appear when the cache is
			// unavailable.
			try
			{
				return await CacheDatabase.UserAccount.GetOrCreateObject(TipsEnabledKey, () => true);
			}
			catch (Exception ex)
			{
				this.Log().Warn(ex, "Failed to load tips enabled setting, defaulting to true");
				return true;
			}
		})
		.Do(enabled => AreTipsEnabled = enabled)
		.ObserveOn(RxSchedulers.MainThreadScheduler)
		.Subscribe(enabled =>
		{
			// When disabled, nothing is shown and no timer runs until EnableTips is called.
			if (enabled)
			{
				ShowNextTipInternal();
				StartTimer();
			}
		});
	}

	[Reactive]
	public bool AreTipsEnabled { get; private set; }

	[Reactive]
	public Tip? CurrentTip { get; private set; }

	[ObservableAsProperty]
	public bool IsVisible { get; }

	private void LoadTips()
	{
		try
		{
			var assembly = Assembly.GetExecutingAssembly();
			var resourceName = "ZalroNo.Beam.WPF.Resources.tips.json";

			using var stream = assembly.GetManifestResourceStream(resourceName);
			// A missing resource leaves the list empty, so the first selection finds nothing and
			// clears CurrentTip.
			if (stream == null)
			{
				this.Log().Error($"Could not find embedded resource: {resourceName}");
				return;
			}

			using var reader = new StreamReader(stream);
			var jsonContent = reader.ReadToEnd();
			var tipsData = JsonConvert.DeserializeObject<TipsData>(jsonContent);

			if (tipsData?.Tips != null)
			{
				_allTips.AddRange(tipsData.Tips);
				this.Log().Info($"Loaded {_allTips.Count} tips");
			}
		}
		catch (Exception ex)
		{
			this.Log().Error(ex, "Failed to load tips from embedded resource");
		}
	}

	/// <summary>
	/// Example: with tips 1, 2 and 3, tip 1 dismissed twice and tip 2 current, only tip 3 can be
	/// chosen.
	/// </summary>
	private void ShowNextTipInternal()
	{
		if (!AreTipsEnabled)
		{
			CurrentTip = null;
			return;
		}

		// Filter out tips that have been dismissed twice in the current session
		var availableTips = _allTips
			.Where(tip => !_sessionDismissalCounts.ContainsKey(tip.Id) || _sessionDismissalCounts[tip.Id] < 2)
			.Where(tip => tip.Id != CurrentTip?.Id) // Don't show the same tip twice in a row
			.ToList();

		// If no tips are available, stop the timer and set CurrentTip to null
		if (!availableTips.Any())
		{
			// With a single tip, the next pass excludes it as the current tip, so it ends here and
			// rotation stops.
			CurrentTip = null;
			StopTimer();
			return;
		}

		// Select a random tip from available tips
		CurrentTip = SelectRandomTip(availableTips);

		this.Log().Info($"Showing tip: {CurrentTip?.Id} - {CurrentTip?.Content}");
	}

	private Tip? SelectRandomTip(List<Tip> availableTips)
	{
		if (!availableTips.Any())
		{
			return null;
		}

		var randomIndex = _random.Next(availableTips.Count);
		return availableTips[randomIndex];
	}

	private void StartTimer()
	{
		StopTimer();
		// The first tick comes 30 seconds after the start, then every 30 seconds; stopping first
		// keeps a single subscription.
		_timerSubscription = Observable.Timer(
			TimeSpan.FromSeconds(TipRotationIntervalSeconds),
			TimeSpan.FromSeconds(TipRotationIntervalSeconds)
		).Subscribe(_ => ShowNextTipInternal());
	}

	private void StopTimer()
	{
		_timerSubscription?.Dispose();
		_timerSubscription = null;
	}

	private void ResetTimer()
	{
		// A stopped timer is not restarted when no tip was chosen; only EnableTips restarts it
		// then.
		if (AreTipsEnabled && CurrentTip != null)
		{
			StartTimer();
		}
	}

	public void ShowNextTip()
	{
		// Track the dismissal of the current tip
		if (CurrentTip != null)
		{
			if (!_sessionDismissalCounts.ContainsKey(CurrentTip.Id))
			{
				_sessionDismissalCounts[CurrentTip.Id] = 0;
			}
			// Counted before the next pick, so a second dismissal excludes this tip at once.
			_sessionDismissalCounts[CurrentTip.Id]++;

			this.Log().Info($"Tip {CurrentTip.Id} dismissed manually {_sessionDismissalCounts[CurrentTip.Id]} times this session");
		}

		ShowNextTipInternal();
		ResetTimer();
	}

	public async Task DisableAllTips()
	{
		try
		{
			// In-memory state changes before the write, so tips stay off for this session even if
			// persisting fails.
			AreTipsEnabled = false;
			CurrentTip = null;
			StopTimer();
			await CacheDatabase.UserAccount.InsertObject(TipsEnabledKey, false);
			this.Log().Info("Disabled all tips");
		}
		catch (Exception ex)
		{
			this.Log().Error(ex, "Failed to disable tips");
		}
	}

	public async Task EnableTips()
	{
		try
		{
			AreTipsEnabled = true;
			// Clearing the counts returns twice-dismissed tips to rotation.
			_sessionDismissalCounts.Clear(); // Reset session dismissals
			await CacheDatabase.UserAccount.InsertObject(TipsEnabledKey, true);
			this.Log().Info("Enabled tips and reset session dismissals");
			ShowNextTipInternal();
			StartTimer();
		}
		catch (Exception ex)
		{
			this.Log().Error(ex, "Failed to enable tips");
		}
	}

	public void Dispose() => StopTimer();
}
