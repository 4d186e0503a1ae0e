using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Captures the last-applied design-criteria preferences and hands them to new configurations as living
/// defaults, so adding a member inherits the project's optimization criteria rather than snapping back.
/// Session-only, like <see cref="DesignCodeDefaults"/> — no persistence across restarts.
/// </summary>
public sealed class DesignCriteriaDefaults : IDesignCriteriaDefaults
{
    private readonly Subject<Unit> _changed = new();

    private DesignCriteriaPreferences _current;
    private string? _searchMethodNote;
    /// <summary>
    /// Preference notes accumulate: each Record appends, duplicates included. The search-method
    /// note is a single slot where the latest Record wins.
    /// </summary>
    private ImmutableArray<string> _preferenceNotes = ImmutableArray<string>.Empty;

    public DesignCriteriaDefaults(DesignCriteriaPreferences? initial = null)
        => _current = initial ?? DesignCriteriaPreferences.Default;

    public DesignCriteriaPreferences Current => _current;

    /// <summary>
    /// The concrete-strain rates the rates sheet listed before its table — seeded once at
    /// startup, the app host's single loader. The non-null default is the preferences
    /// default's own Swedish tolerances (one authored pair).
    /// </summary>
    public ConcreteRateSeed ConcreteRatesBeforeTheRateTable { get; private set; } = ConcreteRateSeed.SwedishDefault;

    /// <summary>
    /// Seeding replaces the value without raising Changed. Code that must react to it has to read
    /// it after seeding.
    /// </summary>
    public void SeedConcreteRatesBeforeTheRateTable(ConcreteRateSeed seed) => ConcreteRatesBeforeTheRateTable = seed;

    public IObservable<Unit> Changed => _changed.AsObservable();

    public void Remember(DesignCriteriaPreferences prefs)
    {
        // Preferences equal to the current ones raise no notice. The Record methods below never
        // raise Changed.
        if (_current == prefs) return;
        _current = prefs;
        _changed.OnNext(Unit.Default);
    }

    /// <summary>
    /// An objective preferences file was unreadable: it took the default, and — as with an unreadable
    /// annex — a later safe carry-forward must not write that fallback over the user's file, so the
    /// notice parks here until the next user-initiated Remember carries it.
    /// </summary>
    public void RecordUnreadableObjective(string? rejectedKey)
        => _preferenceNotes = _preferenceNotes.Add(DesignProposalsCopy.UnreadableObjectivePreference(rejectedKey));

    /// <summary>
    /// A preferences file carried a ranking mode the product once offered (the proposal column) but no
    /// longer does; until the next safe carry-forward the carry keeps the replaced objective rather
    /// than silently moving the project to another mode.
    /// </summary>
    public void RecordRetiredTradeOff(DesignObjective rankedBy)
        => _preferenceNotes = _preferenceNotes.Add(DesignProposalsCopy.RetiredTradeOffPreference(rankedBy));

    /// <summary>
    /// A saved key named a search method that no longer exists: the future search falls back to The
    /// standard, and a later safe carry-forward must not write that fallback over the saved key, so
    /// the notice parks here until the next user-initiated Remember carries it.
    /// </summary>
    public void RecordRetiredSearchMethod(string savedKey)
        => _searchMethodNote = DesignProposalsCopy.RetiredSearchMethodPreference(savedKey);

    /// <summary>
    /// Returns every parked note in recorded order and resets the list to an empty array, not a
    /// default one. A second call therefore yields zero notes.
    /// </summary>
    public ImmutableArray<string> ConsumePreferenceNotes()
    {
        var notes = _preferenceNotes;
        _preferenceNotes = ImmutableArray<string>.Empty;
        return notes;
    }

    public string? ConsumeSearchMethodNote()
    {
        // Read then cleared, so the note is handed out once and a second call returns null.
        var note = _searchMethodNote;
        _searchMethodNote = null;
        return note;
    }
}
