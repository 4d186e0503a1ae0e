using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

// From raw moves to the surfaces' UndoRedoNotice — the one place the rapid-move
// filter is wired, so every surface that announces undo and redo does it alike.
// The no-net-change test lives in UndoRedoNotice.For.
public static class UndoRedoAnnouncer
{
    // The quiet gap after which a run of rapid moves is over and announced as one.
    public static readonly TimeSpan RunSettles = TimeSpan.FromMilliseconds(400);

    // Moves are buffered into runs that end once no move has followed for RunSettles.
    // A run is announced only while the setting enables undo/redo messages, and its
    // notice is projected from the state before its first move to the state after its
    // last; a run with no net change yields no notice.
    public static IObservable<string?> Announce(IObservable<TimelineMove> moves, IAppSettingsService settings,
        IScheduler scheduler)
    {
        // Sharing the source means the buffered moves and the throttle that closes each buffer use
        // one subscription, rather than each subscribing to moves separately.
        var shared = moves.Publish().RefCount();
        // The setting is read when a run closes, so toggling it mid-run decides that whole run. An
        // undo followed by a redo inside one run projects Before to After with no net change.
        return shared
            .Buffer(() => shared.Throttle(RunSettles, scheduler))
            .Where(run => run.Count > 0 && settings.UndoRedoMessagesEnabled)
            .Select(run => UndoRedoNotice.For(run[0].Before, run[^1].After))
            .Where(sentence => sentence is not null).Select(sentence => sentence);
    }
}
