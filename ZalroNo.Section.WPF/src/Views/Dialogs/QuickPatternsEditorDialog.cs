/*
 * Shows the quick-patterns editor as a modal dialog and returns the layout request, generated bars
 * and append mode, or null when the user does not apply. ShowAsync builds the content and has
 * Around wrap it and tie the primary button to the view model's CanApply; that subscription is
 * disposed once the dialog closes.
 */
using System.Collections.Immutable;
using System.Windows;

using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Views.Dialogs;

internal static class QuickPatternsEditorDialog
{
    public sealed record Result(
        ReinforcementLayoutRequest Request,
        IReadOnlyList<ReinforcementBarState> GeneratedBars,
        bool AppendMode);

    public static async Task<Result?> ShowAsync(
        FrameworkElement owner,
        GeometryState geometry,
        LayoutSeat seat,
        ImmutableList<ReinforcementBarState> existingBars,
        BarFaces faces,
        ReinforcementLayout.Pattern? livePattern = null,
        bool startFromLivePattern = false)
    {
        var content = new QuickPatternsEditorContent(
            geometry, seat, existingBars, faces, livePattern, startFromLivePattern);
        var (dialog, applyEnabling) = Around(content);
        using (applyEnabling)
        {
            // CanApply is checked again after closing, so a primary close while the pattern cannot
            // be applied still yields null.
            if (await dialog.ShowOverAsync(owner) != ModalDialogResult.Primary || !content.ViewModel.CanApply)
                return null;
            return new Result(content.Request, content.GeneratedBars, content.AppendMode);
        }
    }

    internal static (ModalDialog Dialog, IDisposable CanApplyBinding) Around(QuickPatternsEditorContent content)
    {
        var dialog = new ModalDialog
        {
            Title = "Quick Patterns",
            Content = content,
            PrimaryButtonText = "Apply Pattern",
            CloseButtonText = "Cancel",
            HoldsItsTop = true
        };
        // WhenAnyValue emits the current value on subscribe, so the button's starting state
        // already matches CanApply.
        var binding = content.ViewModel.WhenAnyValue(x => x.CanApply)
            .Subscribe(can => dialog.IsPrimaryButtonEnabled = can);
        return (dialog, binding);
    }
}
