using System;

namespace ZalroNo.Section.Core.Services.Navigation;

/// <summary>Receives navigation requests.</summary>
public interface INavigationHost {
    /// <summary>Fires when a caller asks the host to navigate.</summary>
    IObservable<NavDestination> Requests { get; }

    /// <summary>
    /// Host calls this whenever the visible page changes so services can read
    /// the current page.
    /// </summary>
    void ReportCurrentPage(NavDestination page);
}
