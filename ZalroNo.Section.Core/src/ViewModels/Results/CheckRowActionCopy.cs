namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The wording the results hang on the row's one press — the row verb and the pane's controls
/// draw on the same phrases, which no one type owns.
/// </summary>
public static class CheckRowActionCopy
{
    /// <summary>
    /// The pane's closing control.
    /// </summary>
    public const string CloseTheCalculation = "Close the calculation";

    /// <summary>
    /// The pane's back control — the wording for the results the press opened the pane over.
    /// </summary>
    public const string BackToTheResults = "Results";

    /// <summary>The pane's prev control — the check above the inspected one in the run's order.</summary>
    public const string PreviousCheck = "Previous check";

    /// <summary>The pane's next control — the check below the inspected one in the run's order.</summary>
    public const string NextCheck = "Next check";

    /// <summary>
    /// What the generated governing-combination force column states: it is combined from the load
    /// cases, which are changed on the Forces page.
    /// </summary>
    public const string GeneratedForceIsReadOnly = "Combined from the load cases: change them on the Forces page.";

    /// <summary>
    /// The row's accessible name — the check and the press it invites: it opens the calculation.
    /// </summary>
    public static string OpenTheCalculation(string checkName) =>
        checkName + ", open the calculation";
}
