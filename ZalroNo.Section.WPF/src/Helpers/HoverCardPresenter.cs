using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Shows and hides one <see cref="ChartHoverCard"/>. A hide asked for while the pointer moves between points waits a
/// moment, so the card does not flicker; showing again within that moment keeps it up. Every hide runs
/// <c>onHidden</c> once the card is gone.
/// </summary>
public sealed class HoverCardPresenter : IDisposable
{
    private static readonly TimeSpan HideGrace = TimeSpan.FromMilliseconds(120);
    private readonly ChartHoverCard _card;
    private readonly Action _onHidden;
    private readonly DispatcherTimer _hide;

    public HoverCardPresenter(ChartHoverCard card, Action onHidden)
    {
        _card = card;
        _onHidden = onHidden;
        _hide = new DispatcherTimer(DispatcherPriority.Input, card.Dispatcher) { Interval = HideGrace };
        _hide.Tick += (_, _) => HideNow();
    }

    public bool IsShown => _card.Visibility == Visibility.Visible;

    /// <summary>Shows the card where its transform already puts it.</summary>
    public void Show()
    {
        _hide.Stop();
        _card.Visibility = Visibility.Visible;
    }

    /// <summary>Places the card beside <paramref name="position"/> within <paramref name="host"/>, then shows it.</summary>
    public void ShowAt(TranslateTransform transform, FrameworkElement host, Point position)
    {
        HoverCardPlacement.Place(transform, _card, host, position);
        Show();
    }

    public void RequestHide()
    {
        if (IsShown && !_hide.IsEnabled) _hide.Start();
    }

    public void HideNow()
    {
        _hide.Stop();
        if (!IsShown) return;
        _card.Visibility = Visibility.Collapsed;
        _onHidden();
    }

    public void Dispose() => _hide.Stop();
}
