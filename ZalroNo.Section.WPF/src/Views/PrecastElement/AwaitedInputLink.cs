using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// Reaches an unfinished <see cref="AwaitedInput"/> in the opened member window – selects the member's tab, opens the header menu that holds the input and focuses its field – through the live window the link sits in: its view and its selected tab.
/// </summary>
internal static class AwaitedInputLink
{
    /// <summary>
    /// The open step is tried at most this many times, once per dispatcher pass. A drawing not laid
    /// out by then leaves the menu unchecked.
    /// </summary>
    private const int Attempts = 3;

    /// <summary>
    /// Only hyperlinks tagged with an AwaitedInput react. Any other click passes through unhandled.
    /// </summary>
    public static void OnAwaitedInputClick(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not Hyperlink { Tag: AwaitedInput input })
            return;

        Change(link: (Hyperlink)e.OriginalSource, input, e);
    }

    public static void OnAssumedInputClick(object sender, RoutedEventArgs e)
    {
        // Only notes offering to change an assumed value react. Other row notes pass through
        // unhandled.
        if (e.OriginalSource is not Hyperlink { CommandParameter: RowNote { Action: RowNoteAction.ChangeAssumed } note })
            return;

        // An assumed value that cannot name its input is left inert.
        if (AssumedInputs.InputOf(note.Text) is { } input)
            Change(link: (Hyperlink)e.OriginalSource, input, e);
    }

    /// <summary>
    /// Only strength at transfer names a field to focus. Every other awaited input stops at its
    /// checked menu.
    /// </summary>
    private static void Change(Hyperlink link, AwaitedInput input, RoutedEventArgs e)
    {
        // Reach the window the link clicked from – an open window sits behind the core window, never first in the application's own list.
        Reach(link, e,
            show: tab => tab.ShowInput(input),
            open: (view, tab) => input switch
            {
                // A span lives with the load that awaits its length – open that load.
                AwaitedInput.SlabSpan => tab.Grid.OpenTheLoadAwaitingASlabSpan(),
                _                     => Check(MenuOf(view, tab, input),
                                               input is AwaitedInput.StrengthAtTransfer ? FieldOf(new MissingInput.StrengthAtTransfer()) : null) });
    }

    public static void OnMissingInputClick(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not Hyperlink { Tag: MissingInput input } link)
            return;

        // A missing input has nothing to show in the tab itself. It is reached only through its
        // header menu.
        Reach(link, e,
            show: tab => { },
            open: (view, tab) => Check(Header(view, tab, HeaderMenu(input)), FieldOf(input)));
    }

    /// <summary>
    /// Opens the header menu to a specific field and lands focus in it – ready to fill, not merely the menu open. The release menu is unchecked first, so a menu it covers is reachable too.
    /// </summary>
    public static void OpenHeaderMenu(FrameworkElement from, MissingInput input)
    {
        if (from.DataContext is not MemberTabViewModel tab)
            return;

        // The tab is matched by reference across every open window, so a tab with equal values in
        // another window is never picked. With no match nothing opens.
        PrecastElementView? view = Application.Current.Windows.OfType<Window>()
                                              .SelectMany(ElementTree.Descendants)
                                              .OfType<PrecastElementView>()
                                              .FirstOrDefault(candidate => ReferenceEquals(candidate.ViewModel?.SelectedTab, tab));

        if (view is null)
            return;

        // The release menu can sit above the menu to open.
        if (Header(view, tab, "ReleaseField") is { } release)
            release.IsChecked = false;

        Open(view, () => Check(Header(view, tab, HeaderMenu(input)), FieldOf(input)), Attempts);
    }

    /// <summary>
    /// Reaches the member window behind a click and opens it to the element's tab once its drawing has laid out, retrying a drawing still rendering next frame. <paramref name="show"/> runs once the tab is selected.
    /// </summary>
    private static void Reach(Hyperlink link, RoutedEventArgs e, Action<MemberTabViewModel> show,
                              Func<PrecastElementView, MemberTabViewModel, bool> open)
    {
        // The nearest ancestor whose data context is a member tab names the tab. The ancestor
        // chain is listed once and read for both the view and the tab.
        var ancestors = link.SelfAndAncestors().ToList();
        PrecastElementView? view = ancestors.OfType<PrecastElementView>().FirstOrDefault();

        if (view?.ViewModel is not { } model
         || ancestors.OfType<FrameworkElement>().Select(element => element.DataContext)
                     .OfType<MemberTabViewModel>().FirstOrDefault() is not { } tab)
            return;

        // The click is marked handled only once both the view and the tab are found. A click
        // outside a member window still bubbles on.
        e.Handled = true;
        // The tab is selected before any search because Shown skips invisible subtrees. Its
        // content must be visible first.
        model.SelectedTab = tab;
        show(tab);
        Open(view, () => open(view, tab), Attempts);
    }

    /// <summary>
    /// Tries <paramref name="open"/> now and, while it finds nothing and attempts remain, again next frame – the drawing lays out after the window opens.
    /// </summary>
    private static void Open(PrecastElementView view, Func<bool> open, int attempts)
    {
        // Loaded priority runs below Render, so each try follows the layout and rendering already
        // queued. With attempts at 1 it runs once and does not retry.
        _ = view.Dispatcher.InvokeAsync(() =>
        {
            if (!open() && attempts > 1)
                Open(view, open, attempts - 1);
        }, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Returns true as soon as the menu is found, even if no field gets focus. A found menu
    /// therefore stops any retry.
    /// </summary>
    private static bool Check(ToggleButton? menu, string? field)
    {
        if (menu is null)
            return false;

        menu.IsChecked = true;

        if (field is { } name)
            FocusIn(menu, name);

        return true;
    }

    /// <summary>
    /// Lands focus on a field of the checked header menu – on the menu once it opens, when not already open.
    /// </summary>
    private static void FocusIn(ToggleButton menu, string name)
    {
        // The popup is looked for as a sibling of the button in the same panel. If there is no
        // panel or no popup, the menu stays checked without focus.
        if (menu is { Parent: Panel panel }
         && panel.Children.OfType<Popup>().FirstOrDefault() is { } popup)
        {
            if (popup.IsOpen)
                FocusAfterTheMenu(popup, name);
            else
            {
                void OnOpened(object? sender, EventArgs args)
                {
                    // The handler removes itself, so later openings of the menu do not pull focus
                    // again.
                    popup.Opened -= OnOpened;
                    FocusAfterTheMenu(popup, name);
                }

                popup.Opened += OnOpened;
            }
        }
    }

    /// <summary>
    /// Focuses the named field of a just-opened header menu once it has measured – the field itself when a text box, else the first text box inside it.
    /// </summary>
    private static void FocusAfterTheMenu(Popup popup, string name)
    {
        // ContextIdle waits until the popup's content has been built and measured, so the named
        // field can be found.
        _ = popup.Dispatcher.InvokeAsync(() =>
        {
            if (popup.Child?.Descendants().OfType<FrameworkElement>().FirstOrDefault(element => element.Name == name) is not { } field)
                return;

            // Focus goes to the field itself if it is a text box, else to its first inner text
            // box, else to the field.
            Keyboard.Focus(field as TextBox ?? field.Descendants().OfType<TextBox>().FirstOrDefault() ?? (IInputElement)field);
        }, DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// The field that fills <paramref name="input"/>, if the menu holds one to focus.
    /// </summary>
    private static string? FieldOf(MissingInput input) => input switch
    {
        MissingInput.Humidity                       => null,
        MissingInput.CementClass                    => null,
        MissingInput.FreeEdges                      => null,
        MissingInput.InitialStress          => "InitialStressField",
        MissingInput.StrengthAtTransfer     => "TransferStrengthField",
        MissingInput.ConcreteGrade                  => null,
        MissingInput.StrandPattern                  => null,
        MissingInput.StrandLayers                   => null
    };

    /// <summary>
    /// The header menu whose checklist leads to the field that fills <paramref name="input"/>.
    /// </summary>
    private static string HeaderMenu(MissingInput input) => input switch
    {
        MissingInput.Humidity               => "HumidityField",
        MissingInput.CementClass            => "ConcreteField",
        MissingInput.FreeEdges              => "FreeEdgesField",
        MissingInput.InitialStress          => "StrandsField",
        MissingInput.StrengthAtTransfer     => "ConcreteField",
        MissingInput.ConcreteGrade          => "ConcreteField",
        MissingInput.StrandPattern          => "StrandsField",
        MissingInput.StrandLayers           => "StrandsField"
    };

    /// <summary>
    /// The header menu to check for <paramref name="input"/>.
    /// </summary>
    private static ToggleButton? MenuOf(DependencyObject root, MemberTabViewModel tab, AwaitedInput input) => input switch
    {
        AwaitedInput.ReleaseTensileStrength        => Header(root, tab, "ReleaseField"),
        AwaitedInput.SlabSpan                      => null,
        AwaitedInput.FireExposure                  => Header(root, tab, "FireField"),
        AwaitedInput.StrengthAtTransfer             => Header(root, tab, HeaderMenu(new MissingInput.StrengthAtTransfer())),
        AwaitedInput.BeamEndBars { Left: var left } => Header(root, tab, left ? "LeftEndBarsField" : "RightEndBarsField"),
        // The 'no bearings' button of the member first; else the button of an end whose bearing is not stated.
        AwaitedInput.FinalBearings                 =>
            Shown(root).FirstOrDefault(button => button.Name == "NoBearingsButton"
                                              && ReferenceEquals(button.DataContext, tab.Grid.FinalBearings))
         ?? Shown(root).FirstOrDefault(button => button.Name == "BearingEndButton"
                                              && button.DataContext is FinalBearingEndViewModel { Summary: "Not stated" }
                                              && (ReferenceEquals(button.DataContext, tab.Grid.FinalBearings.Left)
                                               || ReferenceEquals(button.DataContext, tab.Grid.FinalBearings.Right)))
    };

    /// <summary>
    /// The data context is compared by reference, which tells apart same-named menus on other tabs.
    /// </summary>
    private static ToggleButton? Header(DependencyObject root, MemberTabViewModel tab, string name) =>
        Shown(root).FirstOrDefault(button => button.Name == name && ReferenceEquals(button.DataContext, tab));

    /// <summary>
    /// Finds the buttons on screen – skipping any subtree under an element that is not visible.
    /// </summary>
    private static IEnumerable<ToggleButton> Shown(DependencyObject node)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(node, i);

            // A hidden element's whole subtree is skipped. Children that are not UIElements are
            // still searched.
            if (child is not UIElement { IsVisible: false })
            {
                if (child is ToggleButton button)
                    yield return button;

                // The walk is depth-first in visual order and lazy, so FirstOrDefault stops at the
                // first match.
                foreach (ToggleButton nested in Shown(child))
                    yield return nested;
            }
        }
    }
}
