/*
 * Hosts a modal dialog as its Content and makes the rest of its window unusable while that content
 * is present. Block runs when content appears and Unblock when it is cleared. Between them, window
 * input and command bindings are stashed and cleared, and commands and access keys raised outside
 * the host are suppressed. Sibling elements between the host and the window's root are disabled,
 * and the previously focused elements are kept so focus can return afterwards. InTurnAsync queues
 * callers so only one dialog shows at a time.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using ZalroNo.Section.WPF.Behaviors;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls;

public class DialogHost : ContentControl
{
    public const string HostName = "RootDialogHost";

    /// <summary>
    /// The window that is currently blocked, with the bindings and IsEnabled restore actions saved
    /// from it. Unblock uses these to undo Block.
    /// </summary>
    private Window? _blocked;
    private List<InputBinding>? _inputBindings;
    private List<CommandBinding>? _commandBindings;
    private IInputElement[]? _focusBefore;
    private Action[]? _inert;
    private Task _turn = Task.CompletedTask;

    /// <summary>
    /// Finds the host by its registered name in the owner's window, falling back to the
    /// application's main window. It returns null if neither has a DialogHost under that name.
    /// </summary>
    public static DialogHost? Of(DependencyObject owner) =>
        (Window.GetWindow(owner) ?? Application.Current?.MainWindow)?.FindName(HostName) as DialogHost;

    public bool IsShowing => Content is not null;

    /// <summary>
    /// Each subscription attaches its own PreviewKeyDown handler and detaches it on disposal. Keys
    /// pressed while a dialog is showing are dropped from the stream.
    /// </summary>
    public IObservable<KeyEventArgs> ShortcutKeys(UIElement window) =>
        Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
            h => window.PreviewKeyDown += h,
            h => window.PreviewKeyDown -= h)
        .Select(e => e.EventArgs)
        .Where(_ => !IsShowing);

    /// <summary>
    /// Chains callers so each show starts only after the previous caller finished. With calls A, B
    /// and C, B awaits A's task and C awaits B's.
    /// </summary>
    internal async Task<T> InTurnAsync<T>(Func<Task<T>> show)
    {
        Task previous = _turn;
        // Continuations run asynchronously so that SetResult does not start the next dialog inline
        // inside this finally block.
        var mine = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _turn = mine.Task;
        try
        {
            await previous;
            return await show();
        }
        finally
        {
            // The task is completed even when show throws. The previous task is only ever
            // completed this way, so awaiting it never throws and a failed dialog cannot stall the
            // queue.
            mine.SetResult();
        }
    }

    protected override void OnContentChanged(object? oldContent, object? newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        // Only the change from empty to non-empty blocks, and only the change from non-empty to
        // empty unblocks. Swapping one dialog's content for another keeps the window blocked
        // without blocking it twice.
        if (oldContent is null && newContent is not null)
        {
            Block();
        }
        else if (oldContent is not null && newContent is null)
        {
            Unblock();
        }
    }

    private void Block()
    {
        Window? window = Window.GetWindow(this);
        if (window is null)
        {
            return;
        }
        OutsidePressClosesPopupBehavior.ADialogOpensOver(window);
        // The ??= keeps focus captured earlier if its deferred restore has not run yet, so a
        // dialog that reopens quickly does not record focus inside itself.
        _focusBefore ??= [Keyboard.FocusedElement, FocusManager.GetFocusedElement(window)];
        _blocked = window;
        AccessKeyManager.AddAccessKeyPressedHandler(window, SuppressAccessKeyOutside);
        CommandManager.AddPreviewExecutedHandler(window, SuppressExecutedOutside);
        CommandManager.AddPreviewCanExecuteHandler(window, SuppressCanExecuteOutside);
        _inputBindings = window.InputBindings.Cast<InputBinding>().ToList();
        _commandBindings = window.CommandBindings.Cast<CommandBinding>().ToList();
        // The bindings are cleared after being copied so window-level shortcuts cannot fire behind
        // the dialog. Unblock adds them back.
        window.InputBindings.Clear();
        window.CommandBindings.Clear();
        _inert = [.. Behind(window).Select(Inert)];
    }

    private void Unblock()
    {
        if (_blocked is { } window)
        {
            AccessKeyManager.RemoveAccessKeyPressedHandler(window, SuppressAccessKeyOutside);
            CommandManager.RemovePreviewExecutedHandler(window, SuppressExecutedOutside);
            CommandManager.RemovePreviewCanExecuteHandler(window, SuppressCanExecuteOutside);
            window.InputBindings.AddRange(_inputBindings!);
            foreach (CommandBinding binding in _commandBindings!)
            {
                window.CommandBindings.Add(binding);
            }
            foreach (Action restore in _inert!)
            {
                restore();
            }
            _blocked = null;
            _inert   = null;
        }

        if (_focusBefore is { } candidates)
        {
            // Focus is restored later at Input priority. If another dialog has opened by then,
            // _focusBefore is kept for that dialog's own close.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            {
                if (IsShowing)
                {
                    return;
                }
                _focusBefore = null;
                candidates.OfType<UIElement>()
                          .FirstOrDefault(CanTakeFocusBack)?.Focus();
            });
        }
    }

    /// <summary>
    /// Elements inside the host, which belong to the departing dialog, and elements within a menu
    /// are never given focus back.
    /// </summary>
    private bool CanTakeFocusBack(UIElement? element) =>
        element is not null &&
        element.IsVisible &&
        element.IsEnabled &&
        element.Focusable &&
        !IsInside(element) &&
        !HasAncestor(element, node => node is MenuBase);

    /// <summary>
    /// Walks up from the host to the window's Content. At each Panel it yields every child except
    /// the one on the path. For example, if the root Grid holds a main view and this host, only the
    /// main view is yielded. The walk stops early if a parent is missing.
    /// </summary>
    private IEnumerable<UIElement> Behind(Window window)
    {
        DependencyObject node = this;
        while (node != window.Content)
        {
            DependencyObject? parent = node.ParentOf();
            if (parent is null)
            {
                break;
            }
            if (parent is Panel siblings)
            {
                foreach (UIElement sibling in siblings.Children.OfType<UIElement>())
                {
                    if (!ReferenceEquals(sibling, node))
                    {
                        yield return sibling;
                    }
                }
            }
            node = parent;
        }
    }

    private static Action Inert(UIElement element)
    {
        // The local value is read before SetCurrentValue forces false. SetCurrentValue leaves a
        // binding or local value in place, so the restore action can bring it back.
        object local = element.ReadLocalValue(UIElement.IsEnabledProperty);
        element.SetCurrentValue(UIElement.IsEnabledProperty, false);
        return () =>
        {
            // A binding re-reads its source, an unset value is cleared so styles and inheritance
            // apply again, and any other local value is written back.
            if (local is BindingExpressionBase binding)
            {
                binding.UpdateTarget();
            }
            else if (local == DependencyProperty.UnsetValue)
            {
                element.ClearValue(UIElement.IsEnabledProperty);
            }
            else
            {
                element.SetValue(UIElement.IsEnabledProperty, local);
            }
        };
    }

    private bool IsInside(object? source) => HasAncestor(source as DependencyObject, node => ReferenceEquals(node, this));

    private static bool HasAncestor(DependencyObject? start, Func<DependencyObject, bool> match) =>
        start.SelfAndAncestors().Any(match);

    private void SuppressAccessKeyOutside(object sender, AccessKeyPressedEventArgs e)
    {
        // Clearing the target stops an access key from reaching an element outside the dialog.
        if (e.Target is not null && !IsInside(e.Target))
        {
            e.Target = null;
        }
    }

    private void SuppressExecutedOutside(object sender, ExecutedRoutedEventArgs e)
    {
        // Marking the event handled stops a command raised outside the host from executing.
        if (!IsInside(e.OriginalSource))
        {
            e.Handled = true;
        }
    }

    private void SuppressCanExecuteOutside(object sender, CanExecuteRoutedEventArgs e)
    {
        if (IsInside(e.OriginalSource))
        {
            return;
        }
        e.CanExecute = false;
        e.Handled = true;
    }
}
