using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.WPF.Views.Geometry;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Windows
{
    /// <summary>
    /// Hosts the shared <see cref="StatedBoundaryView"/> in a dialog for editing an
    /// outline.
    /// </summary>
    public partial class OutlineEditorWindow : ZalroNo.Section.WPF.Controls.ShellWindow
    {
        private readonly StatedBoundaryViewModel _viewModel;
        private readonly IDisposable _closeSubscription;

        public OutlineEditorWindow(StatedBoundaryViewModel viewModel)
        {
            ArgumentNullException.ThrowIfNull(viewModel);
            _viewModel = viewModel;

            InitializeComponent();

            // Keeps the dialog inside the work area. For example, a 700 px work area turns 720
            // into 652.
            Height = Math.Min(Height, SystemParameters.WorkArea.Height - 48);

            EditorContentPresenter.Content = new StatedBoundaryView
            {
                ViewModel = viewModel
            };

            // Closes the window when the view model reports it is no longer open. True values are
            // filtered out.
            _closeSubscription = viewModel
                .WhenAnyValue(x => x.IsWindowOpen)
                .Where(isOpen => !isOpen)
                .Subscribe(_ => Close());

            // Done and Escape both run the view model's close command.
            DoneButton.Command = viewModel.CloseCommand;

            var closeEditor = new KeyBinding(viewModel.CloseCommand, Key.Escape, ModifierKeys.None);
            InputBindings.Add(closeEditor);
        }

        public static void Show(Window owner, StatedBoundaryViewModel viewModel)
        {
            ArgumentNullException.ThrowIfNull(viewModel);

            // The catch also covers a failure while constructing the window.
            try
            {
                var window = new OutlineEditorWindow(viewModel)
                {
                    Owner = owner
                };
                // The result is not used. The outcome lives in the view model.
                _ = window.ShowDialog();
            }
            catch
            {
                // Close the view model even when the dialog fails, then let the error through.
                _ = viewModel.CloseCommand.Execute().SubscribeResilient(_ => { });
                throw;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Dispose first so the close command below cannot call Close again through
            // IsWindowOpen on a window that has already closed.
            _closeSubscription.Dispose();
            base.OnClosed(e);
            // Run the close command whichever way the window was closed.
            _ = _viewModel.CloseCommand.Execute().SubscribeResilient(_ => { });
        }
    }
}
