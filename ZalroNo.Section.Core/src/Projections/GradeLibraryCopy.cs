using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Every sentence shown about the grade library, kept in one place so that every
/// surface that reads it says the same thing.
/// </summary>
public static class GradeLibraryCopy
{
    /// <summary>The library file could not be read.</summary>
    public const string FileUnreadableHeading = "Your grade library could not be read";
    /// <summary>See <see cref="FileUnreadableHeading"/>.</summary>
    public const string FileUnreadableMessage = "Nothing was deleted. Your saved grades are unavailable, and new ones will not be saved this session.";

    /// <summary>The file is written by a build that understands more of it than this one does.</summary>
    public const string FileFromANewerBuildHeading = "Your grade library is from a newer version of ZalroNo";
    /// <summary>The file is written by a build that understands more of it than this one does.</summary>
    public const string FileFromANewerBuildMessage = "Nothing was deleted. Update ZalroNo to use your saved grades and save new ones.";

    /// <summary>The library loaded, but changes are not being written to disk.</summary>
    public const string SavesAreNotLandingHeading = "Your grades are not being saved";
    /// <summary>See <see cref="SavesAreNotLandingHeading"/>.</summary>
    public const string SavesAreNotLandingMessage = "Grades you add or change this session will be gone the next time you open ZalroNo.";

    /// <summary>Label of the control that moves refused entries aside.</summary>
    public const string MoveRefusedEntriesAsideLabel = "Remove";
    /// <summary>Label of the control that starts a new library.</summary>
    public const string StartNewLibraryLabel = "Start a new library";

    /// <summary>
    /// Label of the control that takes a change back.
    /// </summary>
    public const string Undo = "Undo";

    /// <summary>A change to the library could not be written.</summary>
    public const string ChangeDidNotLand = "Your grade library could not be changed. Nothing was lost.";

    /// <summary>
    /// A fragment with no subject, worded to follow the grade's name.
    /// </summary>
    public const string NoGradeIsNamedSpoken = "not in your grade library";

    /// <summary>See <see cref="NoGradeIsNamedSpoken"/>.</summary>
    public const string MoreThanOneGradeIsNamedSpoken = "named by more than one grade in your library";

    /// <summary>
    /// Leads with the entry's own name when exactly one entry was refused and it has a
    /// name; otherwise counts the refused grades and libraries.
    /// </summary>
    public static string RefusalHeading(string? onlyName, int grades, int libraries)
    {
        // Both conditions must hold. With a null or empty name, a single entry falls through to
        // the count, e.g. "1 grade could not be read". With zero entries, the count is empty and
        // only " could not be read" is left; GradeLibraryBanner.For returns before that can
        // happen.
        if (grades + libraries == 1 && onlyName is { Length: > 0 })
            return $"'{onlyName}' could not be read";

        // Counted gives "" for zero, so " and " appears only when both kinds are present. For
        // example, (2, 1) gives "2 grades and 1 library", and (0, 3) gives "3 libraries".
        string counted = Counted(grades, "grade", "grades") + ((grades > 0 && libraries > 0) ? " and " : "") + Counted(libraries, "library", "libraries");
        return $"{counted} could not be read";
    }

    /// <summary>
    /// A single entry is named by its kind; several are quoted by name, unless one of
    /// the names is empty, in which case they are spoken of as "they".
    /// </summary>
    public static string RefusalMessage(IReadOnlyList<string> names, bool theOnlyOneIsALibrary)
    {
        ArgumentNullException.ThrowIfNull(names);
        // A single entry is already named in the heading, so the message gives its kind instead.
        // theOnlyOneIsALibrary is read only on this path.
        if (names.Count == 1)
            return $"Nothing was deleted. The {(theOnlyOneIsALibrary ? "library" : "grade")} is still in your grade library.";
        // One null or empty name switches the whole list to "They", so no bare '' is ever quoted.
        if (!names.Any(string.IsNullOrEmpty))
            return $"Nothing was deleted. {Quoted([.. names])} are still in your grade library.";

        return "Nothing was deleted. They are still in your grade library.";
    }

    /// <summary>Empty for zero, otherwise the count with the matching noun.</summary>
    private static string Counted(int count, string singular, string plural) =>
        count == 0 ? "" : $"{count} {(count == 1 ? singular : plural)}";

    /// <summary>
    /// No comma before the last name: ["A", "B", "C"] gives "'A', 'B' and 'C'", and ["A", "B"]
    /// gives "'A' and 'B'".
    /// </summary>
    private static string Quoted(IReadOnlyList<string> names) =>
        names.Count == 1
            ? $"'{names[0]}'"
            : $"{string.Join(", ", names.Take(names.Count - 1).Select(n => $"'{n}'"))} and '{names[^1]}'";

    /// <summary>The grade is available this session but did not reach the disk.</summary>
    public static string NotSaved(string gradeName) => $"'{gradeName}' is available this session but was not saved.";

    /// <summary>The newly created grade was saved.</summary>
    public static string SavedGrade(string gradeName) => $"Saved grade '{gradeName}'";

    /// <summary>Names the external library that persisted the grade.</summary>
    public static string SavedGradeTo(string gradeName, string library) => $"Saved grade '{gradeName}' to {library}";

    /// <summary>Reports successful persistence of an edited grade.</summary>
    public static string UpdatedGrade(string gradeName) => $"Updated grade '{gradeName}'";

    /// <summary>An edit that was not written to disk.</summary>
    public static string ChangeNotSaved(string gradeName) => $"Your change to '{gradeName}' was not saved.";

    /// <summary>The grade was removed, and no saved copy of it remains.</summary>
    public static string RemovedGrade(string gradeName) =>
        $"Removed '{gradeName}' from your grade library";

    /// <summary>The grade was removed from the session, but the file on disk still holds it.</summary>
    public static string RemovedHereButStillSaved(string gradeName) =>
        $"'{gradeName}' was removed here, but your saved library still has it.";

    /// <summary>The removed grade was put back.</summary>
    public static string RestoredGrade(string gradeName) =>
        $"Restored '{gradeName}' to your grade library";

    /// <summary>The grade could not be put back because the library it was in is gone.</summary>
    public static string CouldNotBeRestored(string gradeName) =>
        $"'{gradeName}' could not be put back - the library it was in is gone.";

    /// <summary>
    /// fileName is the name the old library was kept under. This text also opens
    /// KeptYourOldLibraryButNothingSaved, so the two toasts start alike.
    /// </summary>
    public static string KeptYourOldLibraryAs(string fileName) => $"Kept your old library as {fileName}";

    /// <summary>The old library was kept, but the new one was not saved.</summary>
    public static string KeptYourOldLibraryButNothingSaved(string fileName) => $"{KeptYourOldLibraryAs(fileName)}, but the new one was not saved.";

    /// <summary>
    /// Nothing was changed because the grade had already left the library.
    /// </summary>
    public static string NoLongerInYourLibrary(string gradeName) =>
        $"'{gradeName}' is no longer in your grade library, so nothing was changed.";

    /// <summary>
    /// Unlike the other messages, the name is not quoted and appears twice. For "X": "No grade in
    /// your library is named X. The section is calculated with the X this project carries."
    /// </summary>
    public static string NoGradeIsNamed(string name) =>
        $"No grade in your library is named {name}. " +
        $"The section is calculated with the {name} this project carries.";

    /// <summary>See <see cref="NoGradeIsNamed"/>.</summary>
    public static string MoreThanOneGradeIsNamed(string name) =>
        $"More than one grade in your library is named {name}. " +
        $"The section is calculated with the {name} this project carries.";
}
