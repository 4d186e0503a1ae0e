using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.UI.Controls;

/// <summary>
/// Exposes the events of one SegmentedRadioGroup as observables: its own UserSelectionChanged here,
/// the element events through the base wrapper. The handler is attached on subscribe and removed on
/// dispose; the stream never completes.
/// </summary>
internal class RxSegmentedRadioGroupEvents(SegmentedRadioGroup data) : RxFrameworkElementEvents(data)
{
    /// <summary>
    /// The selected segment's value, raised only for a selection the user made.
    /// </summary>
    public IObservable<string?> UserSelectionChanged => Observable.Create<string?>(obs => { void Handler(object? sender, string? e) => obs.OnNext(e); data.UserSelectionChanged += Handler; return Disposable.Create(() => data.UserSelectionChanged -= Handler); });
}
