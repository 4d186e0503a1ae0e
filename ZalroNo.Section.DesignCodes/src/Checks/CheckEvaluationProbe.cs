namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// In-process seam that is notified of each check being evaluated.
/// Test-oriented; production code leaves <see cref="Evaluating"/> unset.
/// </summary>
internal static class CheckEvaluationProbe
{
    /// <summary>
    /// AsyncLocal keeps a handler set in one async flow from reaching concurrent flows; null means
    /// no notification.
    /// </summary>
    internal static readonly AsyncLocal<Action<DesignCheckType>?> Evaluating = new();
}
