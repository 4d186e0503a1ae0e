namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The prose the check-calculation pane holds that belongs to no single control: the same words
/// name the behind of the results (the card and the inspected check a press leaves), belong to no
/// one view model, and hold nothing control-specific.
/// </summary>
public static class CheckInspectionCopy
{
    /// <summary>
    /// The verified check and its combination — the shared vocabulary naming the behind of the
    /// results and the inspected check a press leaves. The combination rides along as what
    /// names the specific check.
    /// </summary>
    public static string Label(string check, string combination) =>
        check + ", " + combination;

    /// <summary>Names the behind of the results the pane leaves when closed (Esc or the leave control).</summary>
    public static string Leave(string label) => "Close " + label + " (Esc)";
}
