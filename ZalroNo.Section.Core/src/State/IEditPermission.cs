namespace ZalroNo.Section.Core.State;

/// <summary>
/// Whether the document may be edited right now, and why not when it may not.
/// </summary>
public interface IEditPermission
{
    /// <summary>Why editing is refused now, or null when it is allowed.</summary>
    string? RefusalReason { get; }

    /// <summary>The refusal reason each time it changes.</summary>
    IObservable<string?> RefusalReasonChanges { get; }
}
