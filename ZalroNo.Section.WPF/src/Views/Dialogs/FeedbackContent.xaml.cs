using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using ZalroNo.Desktop;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Helpers;
using Microsoft.Win32;

namespace ZalroNo.Section.WPF.Views.Dialogs;

public partial class FeedbackContent : ReactiveUserControl<FeedbackDialogViewModel>
{
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp"];
    public FeedbackContent()
    {
        // The view model is set before InitializeComponent so it already exists when the
        // activation bindings run.
        ViewModel = new FeedbackDialogViewModel();
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Two-way bindings
            this.Bind(ViewModel, vm => vm.Subject, v => v.SubjectTextBox.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionTextBox.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Email, v => v.EmailTextBox.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.AttachProject, v => v.AttachProjectCheckBox.IsChecked).DisposeWith(d);

            // Repopulate ComboBox when ViewModel.FeedbackType changes programmatically
            this.WhenAnyValue(x => x.ViewModel!.FeedbackType).Subscribe(value =>
            {
                // An unknown tag yields null and clears the selection.
                FeedbackTypeComboBox.SelectedItem = FindItemByTag(value);
            }).DisposeWith(d);

            // ComboBox selection → ViewModel
            FeedbackTypeComboBox.Events().SelectionChanged.Subscribe(e =>
            {
                // A cleared selection or an item without a Tag leaves FeedbackType unchanged.
                if (FeedbackTypeComboBox.SelectedItem is ComboBoxItem item &&
                    item.Tag?.ToString() is { } tag)
                {
                    ViewModel.FeedbackType = tag;
                }
            }).DisposeWith(d);

            // Validation visibility — derived from ShowValidation boolean
            this.OneWayBind(ViewModel, vm => vm.ShowValidation,
                v => v.ValidationMessage.Visibility,
                show => show.ToVisibility()).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ValidationMessage,
                v => v.ValidationMessage.Text).DisposeWith(d);

            // Payload summary
            this.OneWayBind(ViewModel, vm => vm.PayloadSummaryText,
                v => v.PayloadSummaryText.Text).DisposeWith(d);

            // Project state file name
            this.OneWayBind(ViewModel, vm => vm.ProjectStateFileName,
                v => v.ProjectStateFileName.Text).DisposeWith(d);

            // Attachments collection
            this.OneWayBind(ViewModel, vm => vm.Attachments,
                v => v.AttachmentsItemsControl.ItemsSource).DisposeWith(d);

            // Button enabled based on attachment capacity
            this.OneWayBind(ViewModel, vm => vm.CanAddMore,
                v => v.AddImageButton.IsEnabled).DisposeWith(d);

            // Button click → open file picker
            AddImageButton.Events().Click.Subscribe(_ => OpenFilePicker()).DisposeWith(d);

            // Global Ctrl+V paste handler — attach the Loaded+KeyDown pair
            AttachWindowPasteHandler(d);

            // Drag/drop on the whole dialog surface so users can drop anywhere
            this.Events().PreviewDragOver.Subscribe(e =>
            {
                e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
                // Handling the event here keeps child controls such as TextBoxes from overriding
                // the copy effect for file drops.
                e.Handled = true;
            }).DisposeWith(d);

            this.Events().Drop.Subscribe(HandleDrop).DisposeWith(d);
        });
    }

    #region Private functions
    private void OpenFilePicker()
    {
        var dialog = new OpenFileDialog
        {
            Multiselect = true,
            Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.webp|All files|*.*",
            Title = "Attach images"
        };

        if (dialog.ShowDialog() == true)
        {
            foreach (var file in dialog.FileNames)
            {
                AddFromFile(file);
            }
        }
    }

    /// <summary>
    /// Reads an image off the global Win32 clipboard and adds it to the attachments list.
    /// Returns <c>true</c> if an image was captured, <c>false</c> when the clipboard holds none.
    /// </summary>
    private bool TryPasteClipboardImage()
    {
        var bytes = ImageAttachmentHelper.CaptureClipboardImage();
        if (bytes == null)
        {
            return false;
        }
        // The file name uses local time to the second.
        ViewModel!.TryAddImage(bytes, $"clipboard-{DateTime.Now:yyyyMMdd-HHmmss}.png");
        return true;
    }

    /// <summary>
    /// Hooks Ctrl+V onto the top-level window so the keystroke is captured no matter which child
    /// (TextBox, ComboBox, the dialog itself) currently has keyboard focus. Used to grab images
    /// from the user's global Win32 clipboard — screenshots, shared files, anything.
    /// </summary>
    private void AttachWindowPasteHandler(CompositeDisposable d)
    {
        // After Loaded, the content is inside a Window — start listening there.
        var window = Window.GetWindow(this);
        // The window already exists, so the handler is attached now and the Loaded wait is
        // skipped.
        if (window != null)
        {
            AttachToWindow(window);
            return;
        }

        // Before Loaded there may be no window yet, so the handler is attached once, on first
        // load.
        this.Events().Loaded.Take(1).Subscribe(_ =>
        {
            var w = Window.GetWindow(this);
            if (w != null) AttachToWindow(w);
        }).DisposeWith(d);

        void AttachToWindow(Window w)
        {
            // Handling Ctrl+V at PreviewKeyDown (tunneling) lets us beat the focused child to
            // the keystroke and mark it Handled so the TextBox doesn't paste its own text.
            KeyEventHandler keyHandler = (_, e) =>
            {
                // The handler lives on the window, so keystrokes are ignored while this content is
                // not visible.
                if (!IsVisible) return;
                if (e.Key != Key.V) return;
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;
                if (!Clipboard.ContainsImage()) return;

                // Don't consume Ctrl+V if the clipboard ALSO has text — marking Handled when
                // text exists would swallow the text paste.
                var hasText = Clipboard.ContainsText();
                // The image is still added when the clipboard also holds text. The event is marked
                // Handled only when there is no text, so the focused TextBox still gets its text
                // paste.
                if (TryPasteClipboardImage() && !hasText)
                {
                    e.Handled = true;
                }
            };
            // handledEventsToo makes the handler run even when an earlier handler already marked
            // the key as handled.
            w.AddHandler(Window.PreviewKeyDownEvent, keyHandler, handledEventsToo: true);

            // Detach when the view is deactivated.
            Disposable.Create(() => w.RemoveHandler(Window.PreviewKeyDownEvent, keyHandler))
                .DisposeWith(d);
        }
    }

    private void HandleDrop(DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
        // FileDrop data in any other shape is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] files) return;

        foreach (var file in files)
        {
            AddFromFile(file);
        }

        // Marked handled even when no dropped file was accepted.
        e.Handled = true;
    }

    private void AddFromFile(string path)
    {
        // Missing paths and dropped directories are skipped.
        if (!File.Exists(path)) return;
        var ext = Path.GetExtension(path);
        // The comparison ignores case, so ".PNG" is accepted. Files with no extension are skipped,
        // even when they come through the picker's "All files" filter.
        if (!ImageExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase)) return;

        // An IOException skips only this file, and the rest of a multi-file drop or pick is still
        // processed.
        try
        {
            var bytes = File.ReadAllBytes(path);
            ViewModel!.TryAddImage(bytes, Path.GetFileName(path));
        }
        catch (IOException)
        {
            // Skip unreadable files silently
        }
        catch (UnauthorizedAccessException)
        {
            // Skip files the current account cannot read
        }
    }

    private ComboBoxItem? FindItemByTag(string tag)
    {
        foreach (var item in FeedbackTypeComboBox.Items.OfType<ComboBoxItem>())
        {
            if (item.Tag?.ToString() == tag) return item;
        }
        return null;
    }
    #endregion
}
