/*
 * Turns the action chosen from the grade-library banner into a call on the recovery service, and
 * returns the toast to show, if any.
 */
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.ViewModels.Materials;

public static class GradeLibraryBannerActions
{
    /// <summary>
    /// Returns null when there is no action or when moving refused entries aside succeeds; a
    /// successful restart takes its toast from GradeLibraryNotice, and either action failing gives
    /// the same error toast.
    /// </summary>
    public static (string Message, ToastType Kind)? Run(
        GradeLibraryBannerAction? action,
        IGradeLibraryRecovery library) =>
        action switch
        {
            GradeLibraryBannerAction.MoveRefusedEntriesAside =>
                  library.MoveRefusedEntriesAside()
                ? null
                : ("Your grade library could not be changed. Nothing was lost.", ToastType.Error),

            GradeLibraryBannerAction.StartNewLibrary =>
                  library.StartNewLibrary() is { } restart
                ? GradeLibraryNotice.ForFreshLibrary(restart.KeptAs, restart.Saved)
                : ("Your grade library could not be changed. Nothing was lost.", ToastType.Error),

            null => null,
        };
}
