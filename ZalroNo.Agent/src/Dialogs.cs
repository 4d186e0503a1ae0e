namespace ZalroNo.Agent;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

/// <summary>Nothing waits for a modal an agent cannot answer; this asks whether one does.</summary>
public sealed record OpenDialog(string Kind, string Title, IReadOnlyList<string> Text, IReadOnlyList<string> Buttons)
{
    public string Describe()
    {
        var body = new StringBuilder();
        body.AppendLine($"a dialog is open and waits for an answer ({Kind}): {Title}");
        // Lines equal to the title are skipped because the title already heads the description,
        // and at most 12 lines follow it.
        foreach (var line in Text.Where(l => l != Title).Take(12)) body.AppendLine("  " + line);
        body.Append("answer it with press: " + (Buttons.Count == 0 ? "(no buttons found)" : string.Join(" | ", Buttons)));
        return body.ToString();
    }
}

public static class Dialogs
{
    public static OpenDialog? Find(ObjectPaths paths)
    {
        var windows = AgentHost.WindowsShown();

        // Windows are tried from the last in the list to the first, so a later window's overlay is
        // reported before an earlier one's.
        for (var i = windows.Count - 1; i >= 0; i--)
        {
            // Every window is searched for an in-window dialog before any window shown through
            // ShowDialog is reported.
            if (InWindow(windows[i], paths) is { } dialog) return dialog;
        }

        // A window opened through ShowDialog is itself the dialog that waits for an answer.
        foreach (var window in windows.Reverse())
        {
            if (!ShownAsDialog(window)) continue;

            return new OpenDialog("window", window.Title,
                Snapshot.ShownText(window, null),
                [.. Catalog.Of(new ElementScope<DependencyObject>(window), paths).Actions.Where(a => a.Enabled).Select(a => a.Label)]);
        }

        // A native message box is looked for only when no WPF dialog was found.
        return NativeDialogs.Find();
    }

    /// <summary>An element presented itself as a dialog without a window: a confirmation overlaid on
    /// a screen, and what a framework's own dialog service opens on versions that cannot make a
    /// window modal.</summary>
    static OpenDialog? InWindow(Window window, ObjectPaths paths)
    {
        foreach (var visited in ElementTree.Walk(window))
        {
            // Hidden elements, anything under a menu, non-Control nodes and the window itself are
            // skipped, so a window is never reported as a dialog inside itself.
            if (visited is not { Shown: true, Menu: null } || visited.Element is not Control control || control == window) continue;

            // A peer is created when none exists yet, so an element that automation has never read
            // can still report IsDialog.
            var peer = UIElementAutomationPeer.FromElement(control) ?? UIElementAutomationPeer.CreatePeerForElement(control);
            if (peer is null || !peer.IsDialog()) continue;

            var title = peer.GetName();
            var buttons = Catalog.Of(new ElementScope<DependencyObject>(control), paths).Actions.Where(a => a.Enabled).Select(a => a.Label).ToList();
            return new OpenDialog("in " + window.Title,
                string.IsNullOrEmpty(title) ? control.GetType().Name : title!,
                Snapshot.ShownText(control, null),
                buttons);
        }

        return null;
    }

    /// <summary>Wpf records that a window is being shown through ShowDialog. That is the framework's
    /// own account of what its caller asked for, irrespective of the blocking it performs.</summary>
    static bool ShownAsDialog(Window window) => ShowingAsDialog?.GetValue(window) is true;

    /// <summary>
    /// When the field is not found this is null, and ShownAsDialog is then always false.
    /// </summary>
    static readonly FieldInfo? ShowingAsDialog =
        typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
}
