using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Controls.StatusPatterns;

namespace ZalroNo.Section.WPF;

/// <summary>
/// The refusal presented beneath the control whose edit was refused: one callout,
/// held in the adorner layer and moved to whichever control was edited last.
/// </summary>
public static class RefusedEditCallout
{
    /// <summary>
    /// The number of times the callout has been presented.
    /// </summary>
    public static int TimesShown { get; private set; }

    /// <summary>The element that most recently lost keyboard focus, kept until the
    /// dispatcher's next step.</summary>
    private static DependencyObject? _losingFocus;

    /// <summary>Holds one callout, moved to whichever control was edited last.</summary>
    private static CalloutAdorner? _current;

    /// <summary>
    /// The handler is registered with handledEventsToo set, so a focus loss that a control marks
    /// handled is still captured. The static constructor runs on first use of the class, so earlier
    /// losses are not seen.
    /// </summary>
    static RefusedEditCallout() =>
        EventManager.RegisterClassHandler(typeof(UIElement),
            Keyboard.LostKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnLostKeyboardFocus),
            true);

    /// <summary>Presents each refusal beside the control read from
    /// <paramref name="edited"/>, on the dispatcher that attached it.</summary>
    public static IDisposable Attach(
        IObservable<RefusedEdit> refusals,
        Func<DependencyObject?> edited)
    {
        // Attach must run on the dispatcher that owns the controls; refusals from other threads
        // are queued onto it.
        var dispatcher = Dispatcher.CurrentDispatcher;

        return refusals.Subscribe(refusal =>
        {
            // edited() is read when the callout is shown, not when the refusal arrives, so a
            // queued refusal anchors to whatever is being edited at that moment.
            if (dispatcher.CheckAccess())
                Show(AnchorFor(edited()), refusal.Reason);
            else
                dispatcher.BeginInvoke(
                    new Action(() => Show(AnchorFor(edited()), refusal.Reason)));
        });
    }

    /// <summary>The element that just lost keyboard focus, while that loss is still
    /// recent; otherwise the focused element.</summary>
    public static DependencyObject? EditedElement() =>
        _losingFocus ?? Keyboard.FocusedElement as DependencyObject;

    private static void OnLostKeyboardFocus(
        object? sender, KeyboardFocusChangedEventArgs e)
    {
        // LostKeyboardFocus bubbles, so one loss reaches this class handler once for each element
        // on its route; this check queues a single clear for it.
        if (e.OldFocus is not DependencyObject lost || ReferenceEquals(_losingFocus, lost))
            return;

        _losingFocus = lost;

        // The capture lasts until the dispatcher's next step.
        Dispatcher.CurrentDispatcher.BeginInvoke(
            new Func<DependencyObject?>(() => _losingFocus = null));
    }

    public static void Show(FrameworkElement? control, string reason)
    {
        if (control is null)
            return;

        var layer = AdornerLayer.GetAdornerLayer(control);
        if (layer is null)
            return;

        // The same control keeps its callout. Any other control takes over the single callout,
        // after the old one is dismissed and removed.
        if (!ReferenceEquals(_current?.AdornedElement, control))
        {
            Remove();
            _current = new CalloutAdorner(control);
            layer.Add(_current);
        }

        _current.Callout.Show(control, reason);
        // Each presentation is counted, a repeat on the same control included; a missing control
        // or adorner layer leaves the count unchanged.
        TimesShown++;
    }

    /// <summary>Presents the refusal against the grid cell the edited visual sits in,
    /// falling back to the element's anchor when it is in no cell.</summary>
    public static void ShowBesideTheCellOf(DependencyObject? edited, string reason)
    {
        // A cell takes precedence over the element's own anchor.
        var cell = GridCellAround(edited);

        Show(cell ?? AnchorFor(edited), reason);
    }

    private static System.Windows.Controls.DataGridCell? GridCellAround(DependencyObject? element) =>
        Helpers.ElementTree.SelfAndAncestors(element)
            .OfType<System.Windows.Controls.DataGridCell>()
            .FirstOrDefault();

    /// <summary>The message currently held, for the state check; null while closed.</summary>
    public static string? MessageOn(FrameworkElement control) =>
        _current is { Callout.IsOpen: true } open
        && ReferenceEquals(open.AdornedElement, control)
            ? open.Callout.Message
            : null;

    /// <summary>Resolves the layout element a focused control belongs to: item
    /// containers resolve to their items control, and templated parts walk up to the
    /// control whose template holds them, stopping at content presenters.</summary>
    internal static FrameworkElement? AnchorFor(DependencyObject? focused)
    {
        var current = focused;

        while (current is not null)
        {
            // A focused list or combo box item resolves to its items control.
            if (current is System.Windows.Controls.ComboBoxItem or System.Windows.Controls.ListBoxItem)
            {
                // Outside any items control this yields null, and the walk ends with no anchor.
                current = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(current);

                continue;
            }

            // A content presenter as templated parent is not followed, so content from a data
            // template does not resolve to the presenter.
            if (current is FrameworkElement element &&
                element.TemplatedParent is FrameworkElement templated and not System.Windows.Controls.ContentPresenter)
            {
                current = templated;

                continue;
            }

            if (current is not FrameworkElement { Parent: FrameworkElement parent })
                break;

            // A logical parent inside some control's template hands the walk to that control;
            // otherwise the current element is the anchor.
            if (parent.TemplatedParent is not FrameworkElement template ||
                template is System.Windows.Controls.ContentPresenter)
                break;

            current = template;
        }

        return current as FrameworkElement;
    }

    private static void Remove()
    {
        if (_current is null)
            return;

        _current.Callout.Dismiss();
        // If the adorned element no longer has an adorner layer, the adorner is only dismissed and
        // dropped.
        AdornerLayer.GetAdornerLayer(_current.AdornedElement)?.Remove(_current);
        _current = null;
    }

    /// <summary>Measures to nothing, so the page layout is unchanged; the callout is the
    /// adorner's only visual child.</summary>
    private sealed class CalloutAdorner : Adorner
    {
        public PlacementCallout Callout { get; } = new();

        public CalloutAdorner(UIElement adorned) : base(adorned)
        {
            // An adorner extends the logical tree too, so the callout's data
            // context - inherited along the logical tree - reaches the callout.
            AddVisualChild(Callout);
            AddLogicalChild(Callout);
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => Callout;

        protected override Size MeasureOverride(Size constraint)
        {
            Callout.Measure(constraint);
            // The callout is measured for its own size while the adorner reports none, so it takes
            // no room in the layout.
            return default;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The callout gets an empty rectangle at the adorner's origin, while the adorner keeps
            // the full size it was given.
            Callout.Arrange(new Rect(0, 0, 0, 0));
            return finalSize;
        }
    }
}
