namespace ZalroNo.Section.Core.Services;

/// <summary>
/// One value for each chart or view that can be opened in a window of its own.
/// </summary>
public enum PopoutContentType {
    SectionVisualization,
    MxNChart,
    MyNChart,
    MxMyChart,
    MxMyN3D,
}

public interface IPopoutWindowService {
    /// <summary>
    /// Opens a pop out of the given chart. <paramref name="sourceTabIndex"/> is the tab
    /// the engineer was on when the pop out was asked for, where there is one.
    /// </summary>
    void PopOut(PopoutContentType contentType, int? sourceTabIndex);
}
