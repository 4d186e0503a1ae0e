using ZalroNo.Section.WPF.Views;

using ReactiveUI;

using Splat;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Keeps one component that fails to build from blanking the page it belongs to.
///
/// When resolving a view throws, the failure is reported through the supplied handler
/// and a placeholder page that says the view could not be built is returned in its place.
/// </summary>
public sealed class ResilientViewLocator(IViewLocator inner, Action<string, Exception> onFailure) : IViewLocator, IEnableLogger
{
    public IViewFor? ResolveView<T>(T? viewModel, string? contract = null)
    {
        // Worked out before the try so the catch can report it: the route segment if there is one,
        // else the view model's type name.
        var name = (viewModel as IRoutableViewModel)?.UrlPathSegment ?? viewModel?.GetType().Name;

        try
        {
            return inner.ResolveView(viewModel, contract);
        }
        catch (Exception failure)
        {
            onFailure(name!, failure);
            return new FailedPageView(name!, failure) { ViewModel = viewModel };
        }
    }

    /// <summary>
    /// The generic overload gets no placeholder, so a failure here reaches the caller.
    /// </summary>
    public IViewFor<TViewModel>? ResolveView<TViewModel>(string? contract = null)
        where TViewModel : class => inner.ResolveView<TViewModel>(null, contract) as IViewFor<TViewModel>;
}
