namespace ZalroNo.Section.Core.ViewModels.Results;

using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.State;

/// <summary>
/// The assign-levers dialog's one body panel, named by the shape it takes. A closed hierarchy of
/// records: only the nested cases below can derive from it.
/// </summary>
public abstract record FixLeverPanel
{
    /// <summary>
    /// Private, so only the nested records, which sit inside this type, can call it as a base
    /// constructor. A record declared anywhere else fails to compile, so a new panel state must be
    /// added here.
    /// </summary>
    private FixLeverPanel()
    {
    }

    /// <summary>The outcome before any click.</summary>
    public sealed record Closed : FixLeverPanel;

    /// <summary>
    /// Mid-search. <paramref name="Last"/> is the change tried most recently, if any;
    /// <paramref name="Done"/> counts the tries so far.
    /// </summary>
    public sealed record Checking(LeverChange? Last, int Done) : FixLeverPanel;

    /// <summary>Carries the <c>ran</c> so a caller that holds it can read the cause.</summary>
    public sealed record Found(ApplicationState On, FixLeverRun.Ran Run) : FixLeverPanel;

    /// <summary>A prestressed spec, refused before any search.</summary>
    public sealed record NotForPrestressed : FixLeverPanel;

    /// <summary>A change that was applied, with the state it led to.</summary>
    public sealed record Applied(ApplicationState To, LeverChange Change) : FixLeverPanel;
}
