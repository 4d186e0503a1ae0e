namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// A section of a capacity block's outcome.
/// </summary>
public abstract class CapacityBlockRowViewModel : ReactiveUI.ReactiveObject
{
    /// <summary>
    /// Only types in this assembly can derive from this class.
    /// </summary>
    private protected CapacityBlockRowViewModel()
    {
    }
}
