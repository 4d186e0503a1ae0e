using System.Windows.Media;
using ZalroNo.Section.Core.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Production IFrameClock bridging to WPF's CompositionTarget.Rendering: each subscription
/// adds its own handler, removed again when the returned IDisposable is disposed, so
/// ViewModels can Subscribe without referencing WPF.
/// </summary>
public sealed class CompositionTargetFrameClock : IFrameClock
{
	public static CompositionTargetFrameClock Instance { get; } = new();

	private CompositionTargetFrameClock()
	{
	}

	public IDisposable Subscribe(Action<TimeSpan> onFrame)
	{
		// Rendering is declared as a plain EventHandler, but WPF raises it with
		// RenderingEventArgs, which carries RenderingTime.
		EventHandler handler = (_, args) => onFrame(((RenderingEventArgs)args).RenderingTime);
		CompositionTarget.Rendering += handler;
		// Disposing removes only this subscription's handler, so other subscribers keep their
		// frames.
		return System.Reactive.Disposables.Disposable.Create(() => CompositionTarget.Rendering -= handler);
	}
}
