using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// One of this user's own entries, as it sits in their document and as the library hands it
/// to the rest of the application: a grade they recorded under an id.
/// </summary>
/// <remarks>
/// The grade value itself is the shared <see cref="ConcreteGrade"/>, so <see cref="Grade"/>
/// is that type rather than a parallel record.
/// </remarks>
public sealed record ConcreteLibraryGrade
{
    public required string Id { get; init; }

    /// <summary>
    /// The grade exactly as the user typed it.
    /// </summary>
    public required ConcreteGrade Grade { get; init; }
}


/// <summary>
/// The favourites ledger: how many times a grade id has been used, and when last used for
/// ties. Matching by id rather than name keeps the entries honest as definitions move
/// between libraries.
/// </summary>
public sealed record GradeUsageEntry
{
    /// <summary>
    /// Favourites are matched on this id, not on the grade's name.
    /// </summary>
    public required string GradeId { get; init; }
    /// <summary>
    /// Favourites are ranked by this count, with LastUsedTicks deciding ties.
    /// </summary>
    public required int UseCount { get; init; }

    /// <summary>
    /// When last used, recency basis for ties: ticks of a <see cref="DateTimeOffset"/> (never
    /// a <see cref="DateTime"/>, per the serialization primitive rules).
    /// </summary>
    public required long LastUsedTicks { get; init; }

    /// <summary>
    /// This property is derived and not written to the file. The ticks are read with a zero offset,
    /// so they stand for UTC time.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTimeOffset LastUsedTime => new(LastUsedTicks, TimeSpan.Zero);
}


/// <summary>
/// A concrete library as the service layer consumes it: one user's own entries.
/// </summary>
public sealed record ConcreteLibrary : MaterialLibrary
{
    /// <summary>
    /// The user's own grades.
    /// </summary>
    public required System.Collections.Immutable.ImmutableList<ConcreteLibraryGrade> Grades { get; init; }
}


/// <summary>
/// The Usage layer content, kept only because the grade list's favourites filter reads it.
/// </summary>
public sealed record GradeUsageData
{
    public required System.Collections.Immutable.ImmutableDictionary<string, GradeUsageEntry> GradeUsageStats { get; init; }

    /// <summary>
    /// Most recently used grade ids, most recent first.
    /// </summary>
    /// <remarks>
    /// Left out of the file when null.
    /// </remarks>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public System.Collections.Immutable.ImmutableList<string>? RecentGradeIds { get; init; }

    /// <summary>
    /// Each read builds a new empty instance. With RecentGradeIds null, that key is left out of the
    /// file when written.
    /// </summary>
    public static GradeUsageData Default => new()
    {
        GradeUsageStats = ImmutableDictionary<string, GradeUsageEntry>.Empty,
        RecentGradeIds = null,
    };
}
