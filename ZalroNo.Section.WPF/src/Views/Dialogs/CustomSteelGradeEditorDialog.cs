/*
 * Shows a modal dialog for creating or editing a custom reinforcement grade and keeps its primary
 * button enabled only while the editor allows saving. After the dialog closes, it runs the
 * editor's save command or, for every other outcome, its cancel command.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Views.Dialogs;

internal static class CustomSteelGradeEditorDialog
{
    #region Public functions
    public static async Task<Unit> ShowAsync(FrameworkElement owner, CustomSteelGradeEditorViewModel editor)
    {
        var dialog = new ModalDialog
        {
            Title = editor.IsEditMode ? "Edit reinforcement grade" : "New reinforcement grade",
            Content = new CustomSteelGradeEditorContent(editor),
            PrimaryButtonText = editor.IsEditMode ? "Update grade" : "Save grade",
            CloseButtonText = "Cancel"
        };
        // The subscription is disposed when the method returns, so it stays active until the save
        // or cancel command has finished.
        using var _ = editor.WhenAnyValue(x => x.CanSaveCustomGrade).Subscribe(can => dialog.IsPrimaryButtonEnabled = can);

        var result = await dialog.ShowOverAsync(owner);

        // The save check is repeated so that the primary result alone never triggers a save.
        if (result == ModalDialogResult.Primary && editor.CanSaveCustomGrade)
        {
            await editor.SaveCustomGradeCommand.Execute();
        }
        else
        {
            await editor.CancelCustomGradeCommand.Execute();
        }

        return Unit.Default;
    }
    #endregion
}
