/*
 * Base for routable view models; it keeps the host screen and URL path segment given at
 * construction, both read-only afterwards.
 */
using ReactiveUI;
using Splat;

namespace ZalroNo.Section.Core.ViewModels.Base;

public abstract class RoutableViewModelBase : ReactiveObject, IRoutableViewModel, IEnableLogger
{
    public string? UrlPathSegment { get; }

    public IScreen HostScreen { get; }

    protected RoutableViewModelBase(IScreen hostScreen, string urlPathSegment)
    {
        HostScreen = hostScreen;
        UrlPathSegment = urlPathSegment;
    }
}
