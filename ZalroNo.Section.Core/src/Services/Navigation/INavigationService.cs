namespace ZalroNo.Section.Core.Services.Navigation;

/// <summary>Shared navigation service for menu commands and other Core code.</summary>
public interface INavigationService {
    /// <summary>
    /// Reports the visible workspace page from the app host.
    /// </summary>
    NavDestination? CurrentPage { get; }

    /// <summary>
    /// This only asks for a page; CurrentPage is whatever the host last reported.
    /// </summary>
    void RequestPage(NavDestination page);
}
