using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>The grades every picker offers, plus the catalogue's recency.</summary>
public interface IGradeCatalog
{
    /// <summary>
    /// Raised when the choosable grades change, so an open picker refreshes.
    /// </summary>
    event Action GradesChanged;

    /// <summary>
    /// An immutable snapshot, so it does not follow later changes. Call it again after
    /// GradesChanged to see them.
    /// </summary>
    ImmutableList<GradeChoice> AllGrades();

    /// <summary>
    /// Unlike RecognisedSeriesMember, the result is declared non-nullable, so null is not the way
    /// an unknown id is reported.
    /// </summary>
    GradeChoice Find(string gradeId);

    /// <summary>
    /// The grades that present as <paramref name="gradeName"/>.
    /// </summary>
    ImmutableList<GradeChoice> PublishedAs(string gradeName);

    /// <summary>
    /// The grades most relevant to the current use, up to <paramref name="count"/>.
    /// </summary>
    ImmutableList<GradeChoice> MostRelevant(int count);

    /// <summary>Record that <paramref name="gradeId"/> was used now.</summary>
    void RecordUsage(string gradeId);

    /// <summary>
    /// The designations the product can name by designation alone.
    /// </summary>
    ImmutableList<RecognisedDesignation> RecognisedDesignations();

    /// <summary>
    /// The series member a whole-text <paramref name="query"/> names, or
    /// <see langword="null"/> when there is none.
    /// </summary>
    RecognisedDesignation? RecognisedSeriesMember(string query);

    /// <summary>
    /// The presented-name aliases that resolve by designation alone.
    /// </summary>
    ImmutableList<GradeAlias> Aliases();
}
