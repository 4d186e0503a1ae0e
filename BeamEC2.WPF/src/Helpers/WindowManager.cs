/*
 * Keeps at most one tracked window per window type. ShowSingleWindow activates an existing loaded
 * instance, or else creates and shows a new one. Each window removes its own entry when it closes,
 * and CloseAll closes every tracked window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BeamEC2.WPF.Helpers;
public static class WindowManager
{
    private static readonly Dictionary<Type, Window> OpenWindows = new();

    public static void ShowSingleWindow<T>() where T : Window, new()
    {
        // An entry whose window is not loaded is replaced by a new instance.
        if (
            OpenWindows.TryGetValue(typeof(T), out var existingWindow)
            && existingWindow.IsLoaded
        )
        {
            existingWindow.Activate();
            existingWindow.Focus();
            return;
        }

        var window = new T();
        window.Closed += (_, _) => OpenWindows.Remove(typeof(T));

        OpenWindows[typeof(T)] = window;
        window.Show();
    }

    public static void CloseAll()
    {
        // The values are copied first, because each Close raises Closed, and that handler removes
        // the window's entry from the dictionary during the loop.
        foreach (var window in OpenWindows.Values.ToList())
        {
            window.Close();
        }

        OpenWindows.Clear();
    }
}
