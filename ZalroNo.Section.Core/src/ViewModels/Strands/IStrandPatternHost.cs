namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A screen whose strands the strand pattern library reads and writes: the section a pattern is
/// saved from or applied to, and the applying of a saved pattern to the host's strands.
/// </summary>
public interface IStrandPatternHost
{
    /// <summary>The section patterns are read against; emits again whenever it changes.</summary>
    IObservable<StrandPatternSection?> Section { get; }

    /// <summary>The section patterns are read against now, or null where none is offered.</summary>
    StrandPatternSection? CurrentSection { get; }

    /// <summary>Applies a saved pattern to the host's strands.</summary>
    void ApplySavedPattern(StrandPatternSubset subset);
}
