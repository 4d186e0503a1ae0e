using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Moves one result figure between the dock beside the reading and the rows
/// below it. The host decides where it goes; <see cref="Follows"/> holds the
/// current place.
/// </summary>
public sealed class FigureDock
{
    private readonly FrameworkElement _figure;
    private readonly Panel _side, _bottom;
    /// <summary>
    /// Called on each move into the dock, so the slot follows the dock's children as they are then.
    /// </summary>
    private readonly Func<int> _sideSlot;

    public FigureDock(FrameworkElement figure, Panel dock, Func<int> dockAt, Panel rows)
    {
        _figure = figure;
        _side = dock;
        _sideSlot = dockAt;
        _bottom = rows;
    }

    /// <summary>True while the figure sits in the rows; false while it sits in the dock.</summary>
    public bool Follows { get; private set; }

    /// <remarks>
    /// Moving the figure can cost the focused element its place on screen. When the
    /// focused element lies in the dock or the rows but outside the figure, it is
    /// brought back into view once the move has settled.
    /// </remarks>
    public void Place(bool follows)
    {
        if (follows == Follows) return;
        Follows = follows;

        // Read before the figure leaves its panel, since that removal may take focus with it.
        var caret = Keyboard.FocusedElement as FrameworkElement;
        (follows ? _side : _bottom).Children.Remove(_figure);
        if (follows) _bottom.Children.Add(_figure); else _side.Children.Insert(_sideSlot(), _figure);

        if (caret is null || caret.IsDescendantOf(_figure) ||
            (!caret.IsDescendantOf(_side) && !caret.IsDescendantOf(_bottom)))
            return;
        // One pass behind the layout the move dirtied: the move's focus loss is still
        // settling then, and asking now gets nothing.
        _figure.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            // Focus may have moved on by then; only a still-focused element is brought into view.
            if (caret.IsKeyboardFocused || caret.IsKeyboardFocusWithin) caret.BringIntoView();
        });
    }
}
