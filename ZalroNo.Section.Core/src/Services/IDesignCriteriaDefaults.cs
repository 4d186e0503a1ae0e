using System;
using System.Collections.Immutable;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The engineer's design criteria, seeded into every new project. Kept per
/// machine, so it never moves a section save, with the notes on preferences
/// that could not be read held until they are consumed.
/// </summary>
public interface IDesignCriteriaDefaults {
    DesignCriteriaPreferences Current { get; }

    ConcreteRateSeed ConcreteRatesBeforeTheRateTable { get; }

    /// <summary>
    /// Seeds concrete rates for preferences that carry no rate-table entries.
    /// </summary>
    void SeedConcreteRatesBeforeTheRateTable(ConcreteRateSeed seed);

    void Remember(DesignCriteriaPreferences prefs);

    IObservable<System.Reactive.Unit> Changed { get; }

    /// <summary>
    /// The Record methods hold notes about unreadable or retired preferences until they are
    /// consumed.
    /// </summary>
    void RecordUnreadableObjective(string rejectedKey);

    void RecordRetiredTradeOff(DesignObjective rankedBy);

    void RecordRetiredSearchMethod(string savedKey);

    /// <summary>
    /// Consuming hands the notes over, so each note is reported once.
    /// </summary>
    ImmutableArray<string> ConsumePreferenceNotes();

    string ConsumeSearchMethodNote();
}
