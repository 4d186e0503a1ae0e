/*
 * Shows one design check's calculation in a docked pane that follows a results view model through
 * Follow, which swaps the DataContext and shows or hides the pane. It also raises WidthNeeded with
 * the width that would avoid sideways scrolling, and routes paging keys to the tallest scrollable
 * part of the calculation. Escape or the back button only clears the check's open popups.
 */
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.UI.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZalroNo.Section.WPF.Views.Results;

public partial class DockedCalculationView
{
    /// <summary>
    /// Raised with the width the pane asks for. It is raised again with 0 when the shown check
    /// changes, but only if an earlier request was nonzero.
    /// </summary>
    public event Action<double>? WidthNeeded;

    /// <summary>
    /// Last width announced, so the same request is never raised twice.
    /// </summary>
    double _widthNeeded;

    public DockedCalculationView()
    {
        InitializeComponent();
        BackButton.Click += (_, _) => Close();
        // Both buttons share one step command, and the sign gives the direction.
        PreviousButton.CommandParameter = -1;
        NextButton    .CommandParameter =  1;
        PreviewKeyDown += ScrollTheCalculation;
        SizeChanged += (_, _) => Calculation.LayOutTheDockedPanes();
        Calculation.ShowTheVerdictIn(VerdictSlot);
        // Catches ScrollChanged bubbling up from any descendant ScrollViewer.
        AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(WidenPastASidewaysScroll));
    }

    void WidenPastASidewaysScroll(object sender, ScrollChangedEventArgs e)
    {
        // The 0.5 threshold ignores rounding slack. For example, ActualWidth 400 and
        // ScrollableWidth 120.3 ask for ceil(520.3) = 521, and the request never shrinks below an
        // earlier one.
        if (e.OriginalSource is ScrollViewer { ScrollableWidth: > 0.5, HorizontalScrollBarVisibility: not ScrollBarVisibility.Disabled } viewer)
            NeedWidth(Math.Max(_widthNeeded, Math.Ceiling(ActualWidth + viewer.ScrollableWidth)));
    }

    void NeedWidth(double width)
    {
        if (width == _widthNeeded) return;
        _widthNeeded = width;
        WidthNeeded?.Invoke(width);
    }

    void ScrollTheCalculation(object sender, KeyEventArgs e)
    {
        Action<ScrollViewer>? scroll = e.Key switch
        {
            Key.Home     => (ScrollViewer viewer) => viewer.ScrollToHome(),
            Key.End      => (ScrollViewer viewer) => viewer.ScrollToEnd(),
            Key.PageDown => (ScrollViewer viewer) => viewer.PageDown(),
            Key.PageUp   => (ScrollViewer viewer) => viewer.PageUp(),
            Key.Down when Keyboard.FocusedElement is ScrollViewer => (ScrollViewer viewer) => viewer.LineDown(),
            Key.Up   when Keyboard.FocusedElement is ScrollViewer => (ScrollViewer viewer) => viewer.LineUp(),
            _ => null
        };
        // Up and Down get through only when the focused ScrollViewer cannot scroll itself.
        if (scroll == null || e.Handled
            || Keyboard.FocusedElement is TextBoxBase or PasswordBox or ScrollViewer { ScrollableHeight: > 0 }) // focus is there already so we don't steal the arrows
            return;

        var viewers = CalculationPane.FindDescendants<ScrollViewer>().Where(v => v.ScrollableHeight > 0);
        // The viewer with the most hidden height is taken as the main calculation body.
        var viewer = viewers.MaxBy(v => v.ScrollableHeight);
        if (viewer == null) return;
        scroll(viewer);
        e.Handled = true;
    }

    public IDisposable Follow(ResultsViewModel results)
    {
        PreviousButton.Command = results.StepTheCalculationCommand;
        NextButton.Command     = results.StepTheCalculationCommand;
        var bindings = new CompositeDisposable();
        // Updates are marshalled to the UI thread because each subscriber touches controls.
        results.WhenAnyValue(r => r.OpenCheck)        .ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(Show)                           .DisposeWith(bindings);
        results.WhenAnyValue(r => r.OpenCheckPosition).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(position => PositionText.Text = position ?? "").DisposeWith(bindings);
        results.WhenAnyValue(r => r.OpenCheckForce)   .ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(force => { ForceStrip.DataContext = force; ForceStrip.Visibility = force == null ? Visibility.Collapsed : Visibility.Visible; }).DisposeWith(bindings);
        // Disposing this stops all three subscriptions, though the button commands stay set.
        return bindings;
    }

    void Show(DesignCheckRowViewModel? check)
    {
        // Captured before the DataContext is cleared, since afterwards the closed row is lost.
        var previous = check == null ? DataContext as DesignCheckRowViewModel : null; // closing hands the focus back to its row
        NeedWidth(0);
        DataContext = check;
        Visibility  = check == null ? Visibility.Collapsed : Visibility.Visible;
        if (previous != null) FocusTheRowOf(previous);
    }

    void FocusTheRowOf(DesignCheckRowViewModel check)
    {
        if (check == null) return;
        Window.GetWindow(this)?.FindDescendants<DesignCheckRow.DesignCheckRowView>()
              .FirstOrDefault(row => row.DataContext == check)?.RowRoot.Focus();
    }

    /// <summary>
    /// True only when Escape arrives, the pane is shown, and a popup was actually closed.
    /// </summary>
    public bool HandleKey(Key key) => key == Key.Escape && Visibility == Visibility.Visible && Close();

    public bool Close() // a calculation detail popup got the Escape first if one is open
    {
        // Returns false without changes when no check is shown or none of its popups is open.
        if (DataContext is not DesignCheckRowViewModel check || !check.IsAnyPopupOpen) return false;
        check.IsAnyPopupOpen = false;
        return true;
    }
}
