namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// The call site that reached the history by pointer rather than through the
/// keyboard command route.
/// </summary>
public enum HistoryDoor
{
    /// <summary>
    /// Pointer entry points only; the keyboard command route has no member here.
    /// </summary>
    Chevron,
    Palette,
    Menu,
}
