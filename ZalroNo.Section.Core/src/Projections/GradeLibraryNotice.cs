using ZalroNo.Desktop.Notifications;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Turns the outcome of a change to the grade library into a toast's text and
/// severity, so every host posts the same toast for the same facts.
/// </summary>
public static class GradeLibraryNotice
{
    /// <summary>A new grade: where it was saved, or that it was not.</summary>
    public static (string Text, ToastType Severity) ForNewGrade(string gradeName, string? library, bool saved)
    {
        // An unsaved grade is an error even though it is usable this session, and the library is
        // not mentioned because nothing reached it.
        if (!saved)
            return (GradeLibraryCopy.NotSaved(gradeName), ToastType.Error);
        // A null library gives the plain message; any other value is named as where the grade was
        // saved.
        return (library is null ? GradeLibraryCopy.SavedGrade(gradeName) : GradeLibraryCopy.SavedGradeTo(gradeName, library), ToastType.Success);
    }

    /// <summary>An edited grade: saved, or not.</summary>
    public static (string Text, ToastType Severity) ForCorrectedGrade(string gradeName, bool saved) =>
        saved
            ? (GradeLibraryCopy.UpdatedGrade(gradeName), ToastType.Success)
            : (GradeLibraryCopy.ChangeNotSaved(gradeName), ToastType.Error);

    /// <summary>A removed grade: an error only when the disk still holds it.</summary>
    public static (string Text, ToastType Severity) ForRemovedGrade(string gradeName, bool saved, bool wasOnDisk) =>
        (saved || !wasOnDisk
            ? (GradeLibraryCopy.RemovedGrade(gradeName), ToastType.Success)
            : (GradeLibraryCopy.RemovedHereButStillSaved(gradeName), ToastType.Error));

    /// <summary>A restored grade: saved, or available only this session.</summary>
    public static (string Text, ToastType Severity) ForRestoredGrade(string gradeName, bool saved) =>
        saved
            ? (GradeLibraryCopy.RestoredGrade(gradeName), ToastType.Success)
            : (GradeLibraryCopy.NotSaved(gradeName), ToastType.Error);

    /// <summary>A fresh library: the old one's new name, and whether the new one was saved.</summary>
    public static (string Text, ToastType Severity) ForFreshLibrary(string fileName, bool saved) =>
        saved
            ? (GradeLibraryCopy.KeptYourOldLibraryAs(fileName), ToastType.Info)
            : (GradeLibraryCopy.KeptYourOldLibraryButNothingSaved(fileName), ToastType.Error);
}
