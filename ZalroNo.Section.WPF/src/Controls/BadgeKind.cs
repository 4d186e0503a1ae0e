namespace ZalroNo.Section.WPF.Controls;

public enum BadgeKind
{
    /// <summary>
    /// Quiet gray status shape for ambient shell state that must not look like
    /// project metadata or an editable setting.
    /// </summary>
    Metadata,
    /// <summary>
    /// Renders a BadgeStatus value, the workbook currency status.
    /// </summary>
    Tag,
    Verdict,
    State,
    Standard,
    KeyHint
}
