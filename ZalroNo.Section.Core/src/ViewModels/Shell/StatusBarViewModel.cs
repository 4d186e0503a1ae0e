using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Results;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Shell;

/// <summary>
/// The shell's single-row status bar, a marked figure strip at the bottom of the window. Each
/// segment is a live key/value chip: the whole bar is one button whose command hands over to the
/// caller's route to the results.
/// </summary>
public sealed partial class StatusBarViewModel : ReactiveObject, IDisposable
{
	private readonly Action _showResults;
	private readonly ObservableAsPropertyHelper<StatusBarReading> _readingHelper;
	private readonly ObservableAsPropertyHelper<StatusBarLicence> _licenceHelper;
	private readonly ObservableAsPropertyHelper<IReadOnlyList<StatusBarEntry>> _entriesHelper;

	[ObservableAsProperty]
	private StatusBarReading _reading = StatusBarReading.Idle;

	[ObservableAsProperty]
	private StatusBarLicence _licence = new StatusBarLicence("", "");

	[ObservableAsProperty]
	private IReadOnlyList<StatusBarEntry> _entries = [];

	public StatusBarViewModel(
		IObservable<StatusBarReading> readings,
		IObservable<LimitStateStrip> strips,
		IObservable<StatusBarLicence> licence,
		string version,
		Action showResults)
	{
		Version = version;
		_showResults = showResults;

		// One message per refresh, so the headline figures and their stale state can never be
		// seen apart: the state and its verdict figures arrive as one StatusBarReading.
		_readingHelper = readings.ToProperty(this, x => x.Reading, StatusBarReading.Idle);

		// The licence half of the strip's first segment.
		_licenceHelper = licence.ToProperty(this, x => x.Licence, new StatusBarLicence("", ""));

		// CombineLatest emits nothing until both sources have produced a value, so the strips
		// start with Empty to give Entries a list before the first strip arrives. Entries are
		// rebuilt when either the reading or the strip changes, so a status change clears or
		// restores the entries even without a new strip.
		_entriesHelper = this
			.WhenAnyValue(x => x.Reading)
			.CombineLatest(strips.StartWith(LimitStateStrip.Empty),
				(reading, strip) => StatusBarEntry.Of(strip, reading.Analysis))
			.ToProperty(this, x => x.Entries, []);
	}

	/// <summary>
	/// The version chip's text, as the caller supplies it.
	/// </summary>
	public string Version { get; }

	/// <summary>
	/// The source generator exposes this as ShowResultsCommand, which the bar's single button binds
	/// to.
	/// </summary>
	[ReactiveCommand]
	private void ShowResults() => _showResults();

	/// <summary>
	/// Each helper holds a subscription to an observable the caller supplied. Disposing them ends
	/// those subscriptions, so later readings, strips or licence values no longer reach this view
	/// model.
	/// </summary>
	public void Dispose()
	{
		_readingHelper.Dispose();
		_licenceHelper.Dispose();
		_entriesHelper.Dispose();
	}
}
