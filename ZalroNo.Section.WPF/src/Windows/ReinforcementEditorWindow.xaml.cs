using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Views.Reinforcement;
using ReactiveUI;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// Hosts a <see cref="ReinforcementEditorView"/> around its own
/// <see cref="ReinforcementEditorViewModel"/>, built from the <see cref="StateStore"/> and the
/// cover adequacy service its host passes in.
/// </summary>
public partial class ReinforcementEditorWindow : ShellWindow
{
    private readonly ReinforcementEditorViewModel _viewModel;

    /// <remarks>
    /// A plain event rather than an <see cref="ICommand"/>: it is only ever heard by the
    /// window's code-behind host.
    /// </remarks>
    public event EventHandler WindowClosed;

    /// <summary>
    /// <paramref name="stateStore"/> and <paramref name="coverAdequacyService"/> are passed
    /// in rather than resolved here, so the editor works on the state its host shares with it.
    /// </summary>
    public ReinforcementEditorWindow(StateStore stateStore, ICoverAdequacyService coverAdequacyService)
    {
        InitializeComponent();

        _viewModel = new ReinforcementEditorViewModel(stateStore, coverAdequacyService);
        EditorContentPresenter.Content = new ReinforcementEditorView { ViewModel = _viewModel };

        // Esc closes the window.
        // ReSharper disable once HeapView.ObjectAllocation, HeapView.ClosureAllocation
        // ReSharper disable once HeapView.DelegateAllocation
        InputBindings.Add(new KeyBinding(ReactiveCommand.Create(Close), Key.Escape, ModifierKeys.None));
    }

    protected override void OnClosed(EventArgs e)
    {
        // The view model is disposed before WindowClosed is raised, so handlers already see the
        // editor disposed.
        _viewModel.Dispose();
        // WindowClosed fires before the base Closed event, which base.OnClosed raises.
        WindowClosed?.Invoke(this, EventArgs.Empty);
        base.OnClosed(e);
    }
}
