namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>
/// A source of display frames: each subscription is called once per rendered frame with the frame's
/// rendering time, until the returned handle is disposed.
/// </summary>
public interface IFrameClock
{
    IDisposable Subscribe(Action<TimeSpan> onFrame);
}
