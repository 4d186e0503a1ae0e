using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>The results page's two edits of restraint cracking, as state transforms.</summary>
public static class RestraintCrackingEdits
{
    /// <summary>The state with the project's restraint condition declared as <paramref name="condition"/>.</summary>
    public static ApplicationState Declare(ApplicationState state, RestraintCondition condition) =>
        state with { DesignCheckSettings = state.DesignCheckSettings with { Restraint = condition } };

    /// <summary>The state with the restraint crack width check switched on.</summary>
    public static ApplicationState AskFor(ApplicationState state) =>
        state with { DesignCheckSettings = state.DesignCheckSettings with { RestraintCrackWidthOptIn = true } };
}
