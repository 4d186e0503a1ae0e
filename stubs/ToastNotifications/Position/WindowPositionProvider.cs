// Stand-in for ToastNotifications' window position provider: puts a toast in one corner of the
// parent window, moved inwards by the offsets.
using System.Windows;

namespace ToastNotifications.Position;

public interface IPositionProvider
{
    Window? ParentWindow { get; }

    Point GetPosition(double actualPopupWidth, double actualPopupHeight);
}

public enum Corner
{
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft
}

public class WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY) : IPositionProvider
{
    public Window? ParentWindow { get; } = parentWindow;

    public Point GetPosition(double actualPopupWidth, double actualPopupHeight)
    {
        // A maximised window reports its restore position, so the work area stands in for it.
        Rect parent = parentWindow.WindowState == WindowState.Maximized
            ? SystemParameters.WorkArea
            : new Rect(parentWindow.Left, parentWindow.Top, parentWindow.ActualWidth, parentWindow.ActualHeight);

        double left = corner is Corner.TopLeft or Corner.BottomLeft
            ? parent.Left + offsetX
            : parent.Right - actualPopupWidth - offsetX;
        double top = corner is Corner.TopLeft or Corner.TopRight
            ? parent.Top + offsetY
            : parent.Bottom - actualPopupHeight - offsetY;
        return new Point(left, top);
    }
}
