/*
 * Ties an IDisposable subscription to an element's Loaded and Unloaded events. The factory runs on
 * each Loaded, after any current subscription is disposed, and the result is disposed on Unloaded.
 * Reset rebuilds the subscription at once if the element is loaded.
 */
namespace BeamEC2.WPF.Extensions;

public sealed class LoadedSubscription
{
	public LoadedSubscription(FrameworkElement element, Func<IDisposable> subscribe)
	{
		_element = element;
		_subscribe = subscribe;

		element.Loaded += (_, _) => Attach();
		element.Unloaded += (_, _) => Detach();
	}

	public void Reset()
	{
		Detach();
		if (_element.IsLoaded) Attach();
	}

	private void Attach()
	{
		Detach();
		_current = _subscribe();
	}
	private void Detach()
	{
		_current?.Dispose();
		_current = null;
	}

	private readonly FrameworkElement _element;
	private readonly Func<IDisposable> _subscribe;
	private IDisposable? _current;
}
