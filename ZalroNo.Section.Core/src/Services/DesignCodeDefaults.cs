using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Captures the last applied workspace config (design code + edition + annex) and hands it to new
/// configs as living defaults, so adding a member inherits the project's rule set rather than
/// snapping back to a built-in design standard. In memory for the session only; persistence across
/// restarts is a separate decision.
///
/// Remember also drops the launch-frame loading age (newly-made members assume current loading), and
/// the Record* methods remember a design code whose annex or edition could not be loaded — writing
/// that pick down would replace the user's annex or edition with a silent fallback.
/// </summary>
public sealed class DesignCodeDefaults : IDesignCodeDefaults
{
    private readonly Subject<Unit> _changed = new();

    private DesignCodeState _current;
    /// <summary>
    /// The three rejected codes are independent one-shot slots. A second Record overwrites the
    /// first, and recording null clears the slot. Neither Record nor Consume raises Changed.
    /// </summary>
    private string? _rejectedAnnexCode;
    private string? _rejectedAnnexEditionCode;
    private string? _rejectedEditionCode;

    /// <summary>
    /// With no initial state, defaults start from DesignCodeState.Empty.
    /// </summary>
    public DesignCodeDefaults(DesignCodeState? initial = null) =>
        _current = initial ?? DesignCodeState.Empty;

    public DesignCodeState Current => _current;

    public IObservable<Unit> Changed => _changed.AsObservable();

    public void Remember(DesignCodeState dc)
    {
        // The loading age is not a new-member default — drop it so the launch-frame latch's
        // Current-assumes-long-term doctrine holds when adding members to a set seeded from this.
        var withCurrentLoading = dc with { DesignLoadingAge = DesignLoadingAge.AtLeastThreeMonths };
        // The comparison runs after the loading age is reset. Two states that differ only in
        // loading age therefore count as equal and raise no notice.
        if (_current == withCurrentLoading) return;
        _current = withCurrentLoading;
        _changed.OnNext(Unit.Default);
    }

    /// <summary>
    /// An annex file was on disk but unreadable: a plain Remember would persist the one-off fallback
    /// despite the load-failed notice, overwriting the user's annex with last-resort on later adds —
    /// so everything but the annex is remembered and the code parks here for the next safe Remember to
    /// carry.
    /// </summary>
    public void RecordUnreadableAnnex(string? rejectedCode) => _rejectedAnnexCode = rejectedCode;

    public string? ConsumeRejectedAnnexCode()
    {
        // The code is read and then cleared, so it is handed out once and a second Consume returns
        // null.
        var rejected = _rejectedAnnexCode;
        _rejectedAnnexCode = null;
        return rejected;
    }

    /// <summary>
    /// The annex's edition profile was unreadable: the annex takes the persisted code (its own swap
    /// remains safe), but the edition keeps the nearest on-disk profile; next Remember carries both.
    /// </summary>
    public void RecordUnreadableAnnexEdition(string? rejectedCode) => _rejectedAnnexEditionCode = rejectedCode;

    public string? ConsumeRejectedAnnexEditionCode()
    {
        var rejected = _rejectedAnnexEditionCode;
        _rejectedAnnexEditionCode = null;
        return rejected;
    }

    /// <summary>
    /// Same mechanism for the edition profile itself: later safe Remembers (annex pick, reseed) must
    /// not overwrite the user's named edition with the fallback profile.
    /// </summary>
    public void RecordUnreadableEdition(string? rejectedCode) => _rejectedEditionCode = rejectedCode;

    public string? ConsumeRejectedEditionCode()
    {
        var rejected = _rejectedEditionCode;
        _rejectedEditionCode = null;
        return rejected;
    }
}
