namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Workbook currency status rendered by <see cref="BadgeKind.Tag"/>.
/// </summary>
public enum BadgeStatus
{
    /// <summary>
    /// Neutral is the first member, so it is default(BadgeStatus).
    /// </summary>
    Neutral,
    Pass,
    Warning,
    Fail,
    Information,
    NotRun,
    Calculating,
}
