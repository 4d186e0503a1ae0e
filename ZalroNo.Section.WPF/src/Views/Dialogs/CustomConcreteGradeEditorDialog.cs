using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Controls;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// Builds and awaits the concrete-grade editing window over its owner, then
/// saves or cancels through the editor's commands.
/// </summary>
internal static class CustomConcreteGradeEditorDialog
{
    public static async Task<Unit> ShowAsync(FrameworkElement owner, CustomConcreteGradeEditorViewModel editor)
    {
        // "New concrete grade" vs "Edit concrete grade" - one window, both
        // roads: declared once in the viewmodel (IsEditMode), so the
        // window's title and its affirm word follow it.
        var edit = editor.IsEditMode;
        var dialog = new ModalDialog
        {
            Title = edit ? "Edit concrete grade" : "New concrete grade",
            Content = new CustomConcreteGradeEditorContent(editor),
            PrimaryButtonText = edit ? "Update grade" : "Save grade",
            CloseButtonText = "Cancel"
        };

        // The affirm button's enabled state tracks the editor's
        // CanSaveCustomGrade as edits land.
        using var canSaveGate = editor.WhenAnyValue(x => x.CanSaveCustomGrade)
            .Subscribe(can => dialog.IsPrimaryButtonEnabled = can);

        // A primary result alone does not save: CanSaveCustomGrade is read again at close, and
        // every other outcome runs the cancel command.
        if (await dialog.ShowOverAsync(owner) == ModalDialogResult.Primary && editor.CanSaveCustomGrade)
            await editor.SaveCustomGradeCommand.Execute();
        else
            await editor.CancelCustomGradeCommand.Execute();

        // Completes only after save or cancel has finished, so awaiting callers see the editor
        // settled.
        return Unit.Default;
    }
}
