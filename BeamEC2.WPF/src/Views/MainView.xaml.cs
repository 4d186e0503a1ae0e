/*
 * The main application window. Its constructor takes the main view model and registers handlers
 * that turn the shared interactions into Material Design dialogs in the "RootDialog" host, and
 * into Windows open and save file pickers. When the window is closed, the closing handler may
 * cancel the close, ask whether to save, save the project, and then close the window a second
 * time. A static semaphore makes sure dialogs are shown one at a time.
 */
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReactiveUI;
using Serilog;
using BeamEC2.WPF.ViewModels;
using Window = System.Windows.Window;

namespace BeamEC2.WPF.Views;

public partial class MainView : MetroWindow
{
    /// <summary>
    /// Allows only one caller at a time to show a dialog in the root host, so the next request
    /// waits until the dialog on screen has closed.
    /// </summary>
    private static readonly SemaphoreSlim RootDialogGate = new(1, 1);

    /// <summary>
    /// Top margin equal to the title bar height, which places content just below the title bar.
    /// </summary>
    public Thickness TitlebarMargin => new(0, TitleBarHeight, 0, 0);

    /// <summary>
    /// Returns the value the dialog closed with. The gate is released in finally, so a dialog that
    /// throws does not block later dialogs.
    /// </summary>
    private static async Task<object?> ShowInRootDialogAsync(object view)
    {
        await RootDialogGate.WaitAsync();
        try
        {
            return await MaterialDesignThemes.Wpf.DialogHost.Show(view, "RootDialog");
        }
        finally
        {
            RootDialogGate.Release();
        }
    }

    private static Dialogs.MessageDialog MessageDialogFor(string title, string message, ViewModels.Dialogs.DialogType dialogType) =>
        new()
        {
            DataContext = new ViewModels.Dialogs.DialogViewModel
            {
                Title = title,
                Message = message,
                DialogType = dialogType
            }
        };

    /// <summary>
    /// The async lambda is started through Dispatcher.Invoke and its task is discarded, so the
    /// caller returns once the dialog is queued, not when it is dismissed. Failures are logged
    /// because nothing awaits them.
    /// </summary>
    private void ShowDialog(string title, string message, ViewModels.Dialogs.DialogType dialogType) =>
        System.Windows.Application.Current.Dispatcher.Invoke(async () =>
        {
            try
            {
                await ShowInRootDialogAsync(MessageDialogFor(title, message, dialogType));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Could not show the {DialogType} dialog: {Message}", dialogType, exception.Message);
            }
        });

    public MainView(ViewModels.MainViewModel? mainViewModel = null)
    {
        InitializeComponent();
        // A view model passed in by the caller is used if present. Otherwise one is taken from the
        // Splat locator, and that same instance also receives the FileOpen handler below.
        DataContext = mainViewModel ??= Splat.Locator.Current.GetService<ViewModels.MainViewModel>();

        CommonInteractions.ShowMessage.RegisterHandler(interaction =>
        {
            ShowDialog(interaction.Input.Item1, interaction.Input.Item2, ViewModels.Dialogs.DialogType.Message);
            // The output is set right away, so code awaiting ShowMessage continues while the
            // dialog is still open.
            interaction.SetOutput(Unit.Default);
        });

        CommonInteractions.ShowWarning.RegisterHandler(interaction =>
        {
            ShowDialog(interaction.Input.Item1, interaction.Input.Item2, ViewModels.Dialogs.DialogType.Warning);
            interaction.SetOutput(Unit.Default);
        });

        CommonInteractions.ShowError.RegisterHandler(interaction =>
        {
            ShowDialog(interaction.Input.Item1, interaction.Input.Item2, ViewModels.Dialogs.DialogType.Error);
            interaction.SetOutput(Unit.Default);
        });

        CommonInteractions.ShowYesNoCancel.RegisterHandler(async interaction =>
        {
            // Unlike the message handlers, this awaits the dialog, so the caller gets the user's
            // choice as a nullable bool.
            object? result = await ShowInRootDialogAsync(MessageDialogFor(interaction.Input.Item1, interaction.Input.Item2, ViewModels.Dialogs.DialogType.YesNoCancel));
            interaction.SetOutput((bool?)result);
        });

        mainViewModel.FileOpen.RegisterHandler(interaction =>
        {
            OpenFileDialog openFileDialog = new()
            {
                DefaultExt = ".beam-ec2",
                Filter = "Beam EC2 Projects (*.beam-ec2)|*.beam-ec2"
            };
            // An empty string means the user cancelled, because ShowDialog returns a nullable bool
            // and only true counts as a choice.
            string result = openFileDialog.ShowDialog(this) == true ? openFileDialog.FileName : "";
            interaction.SetOutput(result);
        });

        CommonInteractions.FileSaveAs.RegisterHandler(async interaction =>
        {
            // Runs on the main-thread scheduler because the file dialog must be shown on the UI
            // thread, even if Handle was called from elsewhere.
            await System.Reactive.Linq.Observable.Start(() =>
            {
                SaveFileDialog saveFileDialog = new()
                {
                    DefaultExt = ".beam-ec2",
                    Filter = "Beam EC2 Projects (*.beam-ec2)|*.beam-ec2"
                };
                string result = saveFileDialog.ShowDialog(this) == true ? saveFileDialog.FileName : "";
                interaction.SetOutput(result);
            }, RxSchedulers.MainThreadScheduler);
        });

        MouseDown += MainView_MouseDown;
        Closing += OnWindowClosing;
    }

    /// <summary>
    /// async void event handler. e.Cancel is set before the first await, because that is the only
    /// point at which WPF still reads it.
    /// </summary>
    private async void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        BeamEC2.Model.Serialization.ProjectManager projectManager
            = Splat.Locator.Current.GetService<BeamEC2.Model.Serialization.ProjectManager>();

        //1. Save the file, save it as a new file or stop shutting down
        async Task<bool> SaveFileIfRequired()
        {
            // A project with a known location is saved there with no prompt. An unsaved project
            // asks for a path, and a blank path returns false to report that nothing was saved.
            if (!string.IsNullOrEmpty(projectManager.FileLocation))
            {
                // No need to check object structure dirty flag, as we always save the result
                projectManager.SaveProject();
                return true;
            }
            else
            {
                string filename = await CommonInteractions.FileSaveAs.Handle(Unit.Default);
                if (string.IsNullOrWhiteSpace(filename)) return false;

                projectManager.SaveProject(filename);
                return true;
            }
        }

        //2. Wait for the ViewModel to give us permission to close
        if (sender is Window window)
        {
            // When this returns true, the close is cancelled for now and the prompt-and-save
            // sequence decides whether to close again. Otherwise the close goes ahead and
            // ApplicationExit runs.
            if (TerminationViewModel.OnClosingWindow(projectManager.FileDirty))
            {
                e.Cancel = true;
                bool shouldClose = await TerminationViewModel.OnClosingWindow(
                    () => CommonInteractions.ShowYesNoCancel.Handle(("Save File", "Save changes before closing the application?")).ToTask(),
                    SaveFileIfRequired);

                if (shouldClose)
                {
                    // Unwire the event handler to avoid an infinite loop.
                    window.Closing -= OnWindowClosing;
                    // Puts the Close call on a later dispatcher turn so it runs outside the
                    // Closing event that is being handled.
                    await Task.Yield();
                    window.Close();
                }
            }
            else
                TerminationViewModel.ApplicationExit();
        }
    }

    private void MainView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        rootDockPanel.Focus();   // This kills the keyboard focus of any active text box, causing PropertyChanged to be called for the active textbox
    }
}
