using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Commits whatever field the text cursor is presently in, so that everything
/// a save writes has been typed into the model rather than held in a control.
///
/// A <see cref="DataGrid"/> cell edit lands in the model only when the edit is
/// committed, not as the user types; a save begun while the grid is being
/// edited would otherwise write the model as it stood before the last keystrokes.
/// </summary>
public sealed class FocusedEdit : IFocusedEdit
{
    private Func<Application?> _application;

    public FocusedEdit(Func<Application?> application)
    {
        _application = application;
    }

    /// <summary>
    /// Commits the field the text cursor is presently in, so that a save sees
    /// the last keystrokes. Returns false when a grid refuses the commit or an
    /// edit was refused with a callout shown.
    /// </summary>
    /// <remarks>
    /// Focus is read both from the keyboard and from the window's own focus
    /// scope, since either may be the one that still names the edited field.
    /// </remarks>
    public bool TryCommitUnlessRefused()
    {
        // Controls can be touched only on their dispatcher thread. Off that thread nothing is
        // committed and the save goes ahead.
        var application = _application();
        if (application is null || !application.CheckAccess())
            return true;
        if (application.MainWindow is not { } window)
            return true;
        // Snapshot of the callout counter; compared once all fields are handled.
        var before = RefusedEditCallout.TimesShown;
        foreach (var element in FocusedFields(window))
        {
            // Stops at the first refused grid, leaving any remaining field uncommitted.
            if (GridAround(element) is { } grid && !TryCommit(grid))
                return false; // refused: the save waits
            // A TextBox.Text binding updates its source on LostFocus by default, so moving focus
            // away is what writes the typed text to the model.
            if (element is TextBoxBase box)
                ReleaseFocus(box, window);
        }

        // A callout shown during the commit means an edit was refused.
        return RefusedEditCallout.TimesShown == before;
    }

    /// <summary>
    /// Where the text cursor may be, by both routes: the keyboard's focused
    /// element in this window, then the window's own focus scope. Only text
    /// boxes and elements inside a grid are kept.
    /// </summary>
    private static List<DependencyObject> FocusedFields(Window window)
    {
        var elements = new List<DependencyObject>();
        // Keyboard focus in another window, such as a dialog, is ignored.
        if (Keyboard.FocusedElement is DependencyObject focused && Window.GetWindow(focused) == window)
            elements.Add(focused);
        // A menu or toolbar takes keyboard focus into its own focus scope, while the window's
        // scope still names the field last edited.
        if (FocusManager.GetFocusedElement(window) is DependencyObject scoped
            && !elements.Contains(scoped))
            elements.Add(scoped);
        return elements.FindAll(IsField);
    }

    private static bool IsField(DependencyObject element)
        => element is TextBoxBase || GridAround(element) is not null;

    /// <summary>
    /// The nearest grid, counting the element itself and its ancestors.
    /// </summary>
    private static DataGrid? GridAround(DependencyObject element)
        => ElementTree.SelfAndAncestors(element).OfType<DataGrid>().FirstOrDefault();

    /// <returns>
    /// Whether both the cell and the row edit were committed.
    /// </returns>
    private static bool TryCommit(DataGrid grid)
    {
        try
        {
            // The row commit is attempted only when the cell commit succeeded. Both must succeed
            // before the edited item counts as committed.
            return grid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true)
                && grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        }
        catch (System.InvalidOperationException)
        {
            // WPF can throw rather than return false when the commit cannot
            // complete; treat it as a refused commit.
            return false;
        }
    }

    /// <summary>
    /// Clears the committed field's focus within its focus scope, so that WPF
    /// does not restore focus to it afterwards.
    /// </summary>
    private static void ReleaseFocus(TextBoxBase box, Window window)
    {
        // Cleared only when the scope remembers the box itself or one of its ancestors; any other
        // remembered element is left alone.
        if (FocusManager.GetFocusScope(box) is { } scope
            && FocusManager.GetFocusedElement(scope) is DependencyObject restored
            && ElementTree.SelfAndAncestors(box).Contains(restored))
            FocusManager.SetFocusedElement(scope, null);

        // If keyboard focus is still inside the box, move it to the window,
        // or clear it when the window cannot take focus.
        if (box.IsKeyboardFocusWithin && !window.Focus())
            Keyboard.ClearFocus();
    }
}
