using System;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The engineer's chosen design code, kept per machine rather than in project
/// state, together with the annex, annex edition and edition codes that could
/// not be read, each held until it is consumed.
/// </summary>
public interface IDesignCodeDefaults {
    DesignCodeState Current { get; }

    /// <summary>
    /// Stores the chosen code on this machine, never with the project.
    /// </summary>
    void Remember(DesignCodeState dc);

    IObservable<System.Reactive.Unit> Changed { get; }

    /// <summary>
    /// Each Record pairs with a Consume, which hands the held code over so its note is reported
    /// once.
    /// </summary>
    void RecordUnreadableAnnex(string rejectedCode);

    string ConsumeRejectedAnnexCode();

    void RecordUnreadableAnnexEdition(string rejectedCode);

    string ConsumeRejectedAnnexEditionCode();

    void RecordUnreadableEdition(string rejectedCode);

    string ConsumeRejectedEditionCode();
}
