/*
 * Routes page changes both ways. Callers ask for a page through RequestPage, which publishes it on
 * Requests, and the host that shows pages reports back through ReportCurrentPage. One lock guards
 * the current page and serialises publishing, so a request for the page last reported is dropped.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Services.Navigation;

/// <summary>
/// The section platform's page router: publishes page requests and tracks the page currently shown.
/// </summary>
public sealed class NavigationService : INavigationService, INavigationHost
{
    private readonly Subject<NavDestination> _requests = new();
    private readonly Lock _gate = new();
    private NavDestination? _currentPage;

    public NavDestination? CurrentPage
    {
        get { using (_gate.EnterScope()) { return _currentPage; } }
    }

    public IObservable<NavDestination> Requests => _requests.AsObservable();

    public void RequestPage(NavDestination page)
    {
        using (_gate.EnterScope())
        {
            if (_currentPage == page) { return; }
            // OnNext runs while the lock is held, so subscribers run synchronously inside it.
            _requests.OnNext(page);
        }
    }

    public void ReportCurrentPage(NavDestination page)
    {
        using (_gate.EnterScope())
        {
            _currentPage = page;
        }
    }
}
