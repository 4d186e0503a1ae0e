using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// A popout service with no pane popout: every request is ignored.
/// </summary>
public sealed class NoPopOut : IPopoutWindowService
{
    /// <summary>
    /// This is intentionally empty: callers get neither a window nor an error.
    /// </summary>
    public void PopOut(PopoutContentType contentType, int? sourceTabIndex) { }
}
