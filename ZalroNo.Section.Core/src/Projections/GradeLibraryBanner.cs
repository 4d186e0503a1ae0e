using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One thing that happened to the grade library, and what it amounts to: the banner
/// that says it, and the control it offers.
/// </summary>
public sealed record GradeLibraryBanner(
    string Heading,
    string Message,
    GradeLibraryBannerAction Action)
{
    /// <summary>The library file could not be read; a new library can be started.</summary>
    private static readonly GradeLibraryBanner FileUnreadable =
        new(GradeLibraryCopy.FileUnreadableHeading, GradeLibraryCopy.FileUnreadableMessage, new GradeLibraryBannerAction.StartNewLibrary());

    /// <summary>The file is written by a build that understands more of it than this one does.</summary>
    private static readonly GradeLibraryBanner FileFromANewerBuild =
        new(GradeLibraryCopy.FileFromANewerBuildHeading, GradeLibraryCopy.FileFromANewerBuildMessage, null);

    /// <summary>Changes are not reaching the disk; there is no control to offer.</summary>
    private static readonly GradeLibraryBanner SavesAreNotLanding =
        new(GradeLibraryCopy.SavesAreNotLandingHeading, GradeLibraryCopy.SavesAreNotLandingMessage, null);

    /// <summary>
    /// A file fault comes first, then saves that are not landing, then refused entries;
    /// <c>null</c> when there is nothing to say.
    /// </summary>
    public static GradeLibraryBanner? For(
        LibraryFileFault? fault, bool savesAreNotLanding,
        IReadOnlyList<RefusedLibraryEntry> refusedGrades,
        IReadOnlyList<RefusedLibraryEntry> refusedLibraries)
    {
        // A file fault outranks everything else, and its banner hides unsaved changes and refused
        // entries. A fault value not listed here throws instead of showing no banner.
        if (fault is not null)
            return fault switch
            {
                LibraryFileFault.NewerThanThisBuild => FileFromANewerBuild,
                LibraryFileFault.Unreadable => FileUnreadable,
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(fault),
            };
        // Ranked above refused entries, and it offers no control.
        if (savesAreNotLanding) return SavesAreNotLanding;

        // Returning here keeps RefusalHeading and RefusalMessage from ever receiving zero entries.
        if (refusedGrades.Count + refusedLibraries.Count == 0) return null;

        // Built fresh on each call because the text depends on the entries; the three fixed
        // banners above are shared.
        return new GradeLibraryBanner(
            HeadingFor(refusedGrades, refusedLibraries),
            MessageFor(refusedGrades, refusedLibraries),
            new GradeLibraryBannerAction.MoveRefusedEntriesAside());
    }

    /// <summary>Names the entry when exactly one was refused; otherwise the heading counts them.</summary>
    private static string HeadingFor(IReadOnlyList<RefusedLibraryEntry> grades, IReadOnlyList<RefusedLibraryEntry> libraries) =>
        GradeLibraryCopy.RefusalHeading(
            grades.Count + libraries.Count == 1
                ? (grades.Count == 1 ? grades[0] : libraries[0]).DisplayName
                : null,
            grades.Count, libraries.Count);

    /// <summary>
    /// Grades are listed before libraries, so a quoted list always reads in that order.
    /// </summary>
    private static string MessageFor(IReadOnlyList<RefusedLibraryEntry> grades, IReadOnlyList<RefusedLibraryEntry> libraries)
    {
        var names = new List<string>();
        names.AddRange(grades.Select(e => e.DisplayName));
        names.AddRange(libraries.Select(e => e.DisplayName));
        // libraries.Count == 1 matters only when there is a single entry in all, and then there
        // are no grades, so it says whether that entry is a library.
        return GradeLibraryCopy.RefusalMessage(names.ToArray(), theOnlyOneIsALibrary: libraries.Count == 1);
    }
}

/// <summary>
/// The control a grade library banner offers, with the label it shows.
/// </summary>
public abstract record GradeLibraryBannerAction
{
    /// <summary>
    /// Private, so only the nested records below can supply a label.
    /// </summary>
    private GradeLibraryBannerAction(string label) => Label = label;

    /// <summary>
    /// Set once from the GradeLibraryCopy labels, so every banner shows the same wording for the
    /// same control.
    /// </summary>
    public string Label { get; }

    public sealed record MoveRefusedEntriesAside : GradeLibraryBannerAction
    {
        public MoveRefusedEntriesAside() : base(GradeLibraryCopy.MoveRefusedEntriesAsideLabel) { }
    }

    public sealed record StartNewLibrary : GradeLibraryBannerAction
    {
        public StartNewLibrary() : base(GradeLibraryCopy.StartNewLibraryLabel) { }
    }
}
