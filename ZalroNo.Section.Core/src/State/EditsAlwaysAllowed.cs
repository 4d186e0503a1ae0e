/*
 * An edit permission that never refuses: no current refusal reason, and a change stream that emits
 * one null.
 */
using System.Reactive.Linq;

namespace ZalroNo.Section.Core.State;

public sealed class EditsAlwaysAllowed : IEditPermission
{
    public string? RefusalReason => null;
    public IObservable<string?> RefusalReasonChanges { get; } = Observable.Return<string?>(null);
}
