using System;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// A row view of one <see cref="LoadCombinationState"/> on the Load Cases page: a stable view of one combination, updated in place as its
/// state changes.
/// </summary>
public sealed class LoadCaseItemViewModel : ReactiveObject, IDisposable
{
    private readonly RowSource<LoadCombinationState> _source;
    /// <summary>
    /// Held so that Dispose can end the subscription. Until then the row raises Name changes.
    /// </summary>
    private readonly IDisposable _nameSubscription;

    public Guid Id { get; }

    /// <summary>The logical identity this row tracks. Never recreated.</summary>
    public LoadCombinationRef Reference { get; }

    /// <summary>The combination's current name.</summary>
    public string Name => _source.Value!.Name;

    public LoadCaseItemViewModel(LoadCombinationState initial)
    {
        // Taken from the initial state only. UpdateFrom never changes it.
        Id = initial.Id;
        Reference = LoadCombinationRef.For(initial);
        _source = new RowSource<LoadCombinationState>(initial);
        // Only a name change is visible on the card itself.
        _nameSubscription = _source
            .Select(s => s.Name).DistinctUntilChanged().Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Name)));
    }

    /// <summary>
    /// Emits the state. Name raises a change only when the new name differs from the last one.
    /// </summary>
    public void UpdateFrom(LoadCombinationState state) => _source.Emit(state);

    public void Dispose() => _nameSubscription.Dispose();
}
