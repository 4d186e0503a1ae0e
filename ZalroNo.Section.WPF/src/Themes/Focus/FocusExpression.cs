/*
 * Marks the keyboard-focused element and every ancestor with an attached flag. Class handlers are
 * registered once in the static constructor and see focus, Tab and mouse events for all elements.
 * Mark sets the flag up the tree and keeps the marked elements in a per-thread list, and Unmark
 * clears exactly that list. A new focus clears the old marks before any new ones are set, so each
 * thread holds at most one marked chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Themes.Focus;

/// <summary>
/// Marks the keyboard-focused element and its ancestors so they can draw
/// their focus case. The marks are cleared when focus leaves or the mouse
/// is pressed, and are only set when the focus came from the keyboard.
/// </summary>
public static class FocusExpression
{
    /// <summary>
    /// AddOwner returns the same property that ZalroNo.UI.Focus owns, so a value set through this
    /// class is the value read through that one.
    /// </summary>
    public static readonly DependencyProperty ShowsKeyboardFocusProperty =
        global::ZalroNo.UI.Focus.FocusExpression.ShowsKeyboardFocusProperty.AddOwner(typeof(FocusExpression));

    public static bool GetShowsKeyboardFocus(DependencyObject element) =>
        (bool)element.GetValue(ShowsKeyboardFocusProperty);

    public static void SetShowsKeyboardFocus(DependencyObject element, bool value) =>
        element.SetValue(ShowsKeyboardFocusProperty, value);

    /// <summary>
    /// handledEventsToo lets the handlers run even after a control has handled the event; key-up
    /// and mouse-down are hooked for UIElement only.
    /// </summary>
    static FocusExpression()
    {
        EventManager.RegisterClassHandler(
            typeof(UIElement),
            Keyboard.GotKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus),
            handledEventsToo: true);
        EventManager.RegisterClassHandler(
            typeof(UIElement),
            Keyboard.LostKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus),
            handledEventsToo: true);
        EventManager.RegisterClassHandler(
            typeof(UIElement),
            Keyboard.KeyUpEvent,
            new KeyEventHandler(OnKeyUp),
            handledEventsToo: true);
        EventManager.RegisterClassHandler(
            typeof(UIElement),
            Mouse.PreviewMouseDownEvent,
            new MouseButtonEventHandler(OnPreviewMouseDown),
            handledEventsToo: true);
        EventManager.RegisterClassHandler(
            typeof(ContentElement),
            Keyboard.GotKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus),
            handledEventsToo: true);
        EventManager.RegisterClassHandler(
            typeof(ContentElement),
            Keyboard.LostKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus),
            handledEventsToo: true);
    }

    /// <summary>
    /// Forces the handler registrations in <see cref="FocusExpression"/> to
    /// run before any placed control sees a focus event; App calls it first.
    /// </summary>
    internal static void Initialize() => _ = ShowsKeyboardFocusProperty;

    private static void OnGotKeyboardFocus(object? sender, KeyboardFocusChangedEventArgs e)
    {
        // The focus event is raised on each element along its route, so only the element that took
        // focus acts, and it acts once. Old marks are cleared whatever the input device, and new
        // ones are set only for keyboard input.
        if (sender != e.OriginalSource || sender is not DependencyObject focused) return;
        Unmark();
        if (InputManager.Current.MostRecentInputDevice is not KeyboardDevice) return;
        Mark(focused);
    }

    private static void OnKeyUp(object? sender, KeyEventArgs e)
    {
        // A Tab release while nothing is marked marks the element it was raised on, so a Tab still
        // shows focus when the focus change left no marks.
        if (e.Key != Key.Tab || sender != e.OriginalSource || _marked is not null) return;
        if (sender is DependencyObject focused) Mark(focused);
    }

    private static void Mark(DependencyObject focused)
    {
        var marked = new List<DependencyObject>();
        foreach (var element in ElementTree.SelfAndAncestors(focused))
        {
            marked.Add(element);
            SetShowsKeyboardFocus(element, true);
        }
        // The list lets Unmark clear exactly these elements; both callers reach Mark only when no
        // list is held.
        _marked = marked;
    }

    private static void OnLostKeyboardFocus(object? sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender == e.OriginalSource) Unmark();
    }

    private static void OnPreviewMouseDown(object? sender, MouseButtonEventArgs e)
    {
        if (sender == e.OriginalSource) Unmark();
    }

    /// <summary>
    /// Kept per thread, since elements are marked and cleared on their own UI thread.
    /// </summary>
    [ThreadStatic]
    private static List<DependencyObject>? _marked;

    private static void Unmark()
    {
        if (_marked is null) return;
        // ClearValue removes the local value instead of writing false, so the property falls back
        // to its default or inherited value.
        foreach (var element in _marked) element.ClearValue(ShowsKeyboardFocusProperty);
        _marked = null;
    }
}
