// Stand-in for ReactiveUI.Wpf's RoutedViewHost: while loaded, shows the view that the view locator
// resolves for the router's current view model, with that view model set on it.
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI;

public class RoutedViewHost : ContentControl
{
    public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
        nameof(Router), typeof(RoutingState), typeof(RoutedViewHost), new PropertyMetadata(null, (d, _) => ((RoutedViewHost)d).Follow()));

    private IDisposable? _following;

    public RoutedViewHost()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
        Loaded += (_, _) => Follow();
        Unloaded += (_, _) =>
        {
            _following?.Dispose();
            _following = null;
        };
    }

    public RoutingState? Router
    {
        get => (RoutingState?)GetValue(RouterProperty);
        set => SetValue(RouterProperty, value);
    }

    /// <summary>Resolves the views; the application's view locator when not set.</summary>
    public IViewLocator? ViewLocator { get; set; }

    private void Follow()
    {
        _following?.Dispose();
        _following = IsLoaded ? Router?.CurrentViewModel.Subscribe(Show) : null;
    }

    private void Show(IRoutableViewModel? viewModel)
    {
        if (viewModel is null)
        {
            Content = null;
            return;
        }

        IViewLocator locator = ViewLocator ?? ReactiveUI.ViewLocator.Current;
        IViewFor view = locator.ResolveView(viewModel)
            ?? throw new InvalidOperationException($"No view is registered for {viewModel.GetType().FullName}.");
        view.ViewModel = viewModel;
        Content = view;
    }
}
