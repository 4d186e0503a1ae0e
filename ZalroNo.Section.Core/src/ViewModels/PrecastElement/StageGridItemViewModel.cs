using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>A row or a cell of the stage grid, with whether it is refused.</summary>
public abstract partial class StageGridItemViewModel : ReactiveObject
{
    /// <summary>
    /// The generator turns this field into a notifying IsRefused property.
    /// </summary>
    [Reactive]
    private bool _isRefused;

    /// <summary>The grid this item reports back through.</summary>
    private protected StageGridViewModel Grid { get; }

    /// <summary>
    /// Only types in this assembly that derive from this class can build an item.
    /// </summary>
    private protected StageGridItemViewModel(StageGridViewModel grid) => Grid = grid;
}
