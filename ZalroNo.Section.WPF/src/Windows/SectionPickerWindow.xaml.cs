/*
 * Hosts a section picker view in a window whose height is capped to the screen's work area. The
 * window closes itself when the view model reports it is no longer open, and tells the view model
 * once the first frame has rendered. Enter, Escape, Up and Down are caught in preview, before
 * focused controls see them, and turned into view model commands. All subscriptions share one
 * disposable that is released when the window closes, after which cancel is executed.
 */
namespace ZalroNo.Section.WPF.Windows;

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Views.Geometry;
using ZalroNo.UI.Controls;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Controls = System.Windows.Controls;

public partial class SectionPickerWindow : ShellWindow
{
    public const double PreferredHeight = 1096;

    private const double WorkAreaMargin = 48;

    private readonly SectionPickerViewModel _viewModel;
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

    public SectionPickerWindow(SectionPickerViewModel viewModel)
    {
        ArgumentNullException.ThrowIfNull(viewModel);
        this._viewModel = viewModel;
        this.InitializeComponent();

        // Keeps the window within the visible screen: with a 1000-pixel-high work area, the height
        // becomes 952 instead of 1096.
        this.Height = Fits(PreferredHeight);
        this.PickerContentPresenter.Content = new SectionPickerView { ViewModel = viewModel };

        viewModel.WhenAnyValue(x => x.IsWindowOpen)
            .Where(isOpen => !isOpen)
            .Subscribe(_ => this.Close())
            .DisposeWith(this._subscriptions);

        this.Events().ContentRendered
            .Subscribe(_ => viewModel.IsWindowPainted = true)
            .DisposeWith(this._subscriptions);

        this.Events().PreviewKeyDown
            .Where(e => e.Key is Key.Enter or Key.Escape or Key.Up or Key.Down)
            .SubscribeResilient(this.OnNavigationKey)
            .DisposeWith(this._subscriptions);
    }

    private static bool IsTypingInAGrid()
    {
        if (Keyboard.FocusedElement is not Controls.TextBox textBox)
        {
            return false;
        }

        // Walks from the focused text box up through its ancestors, so a text box nested anywhere
        // inside a grid still counts.
        for (DependencyObject? element = textBox; element is not null; element = ElementTree.ParentOf(element))
        {
            if (element is Controls.DataGrid)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the smaller of the wanted height and the work area height minus the margin.
    /// </summary>
    private static double Fits(double wanted) => Math.Min(wanted, SystemParameters.WorkArea.Height - WorkAreaMargin);

    private void OnNavigationKey(KeyEventArgs e)
    {
        // Keys typed into a grid cell editor are left to the grid, including Escape.
        if (IsTypingInAGrid())
        {
            return;
        }

        // Escape always reaches the cancel command, even when a row or radio group that handles
        // navigation has focus.
        if (e.Key != Key.Escape)
        {
            for (DependencyObject? elementUnderFocus = Keyboard.FocusedElement as DependencyObject;
                 elementUnderFocus is not null;
                 elementUnderFocus = ElementTree.ParentOf(elementUnderFocus))
            {
                // A dimension row, or a radio group that navigates with this key, keeps the key
                // for itself and the command is not run.
                if (elementUnderFocus is DimensionRow
                    || (elementUnderFocus is SegmentedRadioGroup group && group.Navigates(e.Key)))
                {
                    return;
                }
            }
        }

        switch (e.Key)
        {
            case Key.Enter:
                this._viewModel.UseHighlightedCommand.Execute().SubscribeResilient(_ => { });
                break;
            case Key.Up:
                this._viewModel.MoveHighlightCommand.Execute(-1).SubscribeResilient(_ => { });
                break;
            case Key.Down:
                this._viewModel.MoveHighlightCommand.Execute(+1).SubscribeResilient(_ => { });
                break;
            case Key.Escape:
                this._viewModel.CancelCommand.Execute().SubscribeResilient(_ => { });
                break;
            default:
                return;
        }

        // Marks the key as handled only after one of the four commands has run.
        e.Handled = true;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Subscriptions are disposed before cancel runs, so any later change to IsWindowOpen no
        // longer calls Close on this window.
        this._subscriptions.Dispose();
        base.OnClosed(e);
        this._viewModel.CancelCommand.Execute().SubscribeResilient(_ => { });
    }
}
