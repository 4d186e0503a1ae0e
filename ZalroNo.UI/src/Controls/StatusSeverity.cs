namespace ZalroNo.UI.Controls;

/// <summary>
/// Visual severity level for inline status indicators.
/// </summary>
public enum StatusSeverity
{
    /// <summary>
    /// Info is the first member, so an unset severity reads as Info.
    /// </summary>
    Info,
    Warning,
    Error,
}
