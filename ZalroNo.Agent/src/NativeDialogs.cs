namespace ZalroNo.Agent;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The answers a dialog has.
///
/// A message box is a dialog class of its own (#32770) and its buttons are windows: its own thread is
/// pumping while it waits, so PostMessage reaches it in a way KeyInput cannot, and which button stands
/// for an answer is the dialog's business rather than the application's.
/// </summary>
public static class NativeDialogs
{
    const string DialogClass = "#32770";
    /// <summary>
    /// BM_CLICK makes the button act as if it had been clicked.
    /// </summary>
    const int ButtonClick = 0x00F5;

    [DllImport("user32.dll")] static extern bool EnumThreadWindows(uint threadId, WindowVisitor visitor, IntPtr state);
    [DllImport("user32.dll")] static extern bool EnumChildWindows(IntPtr parent, WindowVisitor visitor, IntPtr state);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr handle);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetWindowText(IntPtr handle, StringBuilder text, int capacity);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetClassName(IntPtr handle, StringBuilder name, int capacity);
    [DllImport("user32.dll")] static extern bool PostMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);
    [DllImport("kernel32.dll")] static extern uint GetCurrentThreadId();

    delegate bool WindowVisitor(IntPtr handle, IntPtr state);

    public static string? Press(string label)
    {
        // The result is null when there is no message box or the label does not name exactly one
        // button.
        if (Dialog() is not { } dialog) return null;

        var (_, buttons) = Children(dialog);
        var matching = buttons.Where(b => Labels.Matches(b.Text, label)).ToList();
        // A label that matches several buttons presses none of them.
        if (matching.Count != 1) return null;

        // PostMessage queues the click and returns without waiting for the box to handle it.
        PostMessage(matching[0].Handle, ButtonClick, IntPtr.Zero, IntPtr.Zero);
        return "pressed " + matching[0].Text;
    }

    public static OpenDialog? Find()
    {
        if (Dialog() is not { } dialog) return null;

        var (text, buttons) = Children(dialog);
        return new OpenDialog("message box", WindowText(dialog), text, [.. buttons.Select(b => b.Text)]);
    }

    /// <summary>The message box on this thread, when one is open.</summary>
    static IntPtr? Dialog()
    {
        IntPtr? found = null;

        // Only windows of the calling thread are enumerated, so a box is found only from the
        // thread that owns it.
        EnumThreadWindows(GetCurrentThreadId(), (handle, _) =>
        {
            // Returning true continues the enumeration. The first visible window whose class
            // equals "#32770" exactly stops it.
            if (!IsWindowVisible(handle) || ClassOf(handle) != DialogClass) return true;

            found = handle;
            return false;
        }, IntPtr.Zero);
        return found;
    }

    // A button's text carries its accelerator: "&Save".
    static (List<string> Text, List<(string Text, IntPtr Handle)> Buttons) Children(IntPtr dialog)
    {
        var text = new List<string>();
        var buttons = new List<(string, IntPtr)>();

        EnumChildWindows(dialog, (handle, _) =>
        {
            if (!IsWindowVisible(handle)) return true;

            // Every ampersand is removed, so "&Save" reads "Save".
            var value = WindowText(handle).Replace("&", "");
            // Children with no text go into neither list.
            if (value.Length == 0) return true;

            // Only the "Button" class counts as an answer. Any other text is collapsed to single
            // spaces.
            if (ClassOf(handle) == "Button") buttons.Add((value, handle));
            else text.Add(ElementTree.Collapse(value));
            return true;
        }, IntPtr.Zero);

        return (text, buttons);
    }

    static string WindowText(IntPtr handle)
    {
        // Window text longer than 1023 characters is cut off, because the terminating null takes
        // one place.
        var text = new StringBuilder(1024);
        GetWindowText(handle, text, text.Capacity);
        return text.ToString();
    }

    static string ClassOf(IntPtr handle)
    {
        var name = new StringBuilder(256);
        GetClassName(handle, name, name.Capacity);
        return name.ToString();
    }
}
