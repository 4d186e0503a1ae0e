/*
 * Presents the grades of every material library as a queryable catalogue of GradeChoice entries,
 * rebuilt from the library service on each call rather than cached. Ranking is delegated to
 * GradeRanking, using usage from GradeUsageService. Name matching is delegated to GradeLookup, and
 * each grade's domain prior comes from FrecencyScorer. Changes from either service are forwarded
 * as GradesChanged so consumers re-query.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// The searchable concrete-grade catalogue, built from the libraries held by the
/// <see cref="MaterialLibraryService"/>.
/// </summary>
public sealed class ConcreteGradeCatalog : IGradeCatalog
{
    private readonly MaterialLibraryService _libraries;
    private readonly GradeUsageService _usage;

    /// <summary>Raised when the libraries or the recorded usage change.</summary>
    public event Action? GradesChanged;

    public ConcreteGradeCatalog(MaterialLibraryService libraries, GradeUsageService usage)
    {
        _libraries = libraries;
        _usage = usage;
        _libraries.LibrariesChanged += OnLibrariesChanged;
        // Usage changes reuse the library handler, so recording a use also raises GradesChanged
        // and a listener re-ranks.
        _usage.UsageChanged += OnLibrariesChanged;
    }

    public ImmutableList<GradeChoice> AllGrades() =>
        ImmutableList.Create([.. Candidates().Select(c => c.Choice)]);

    /// <summary>
    /// Candidates are rebuilt on each call and scored against the current UTC time, so recency
    /// bonuses shrink between calls even without new usage.
    /// </summary>
    public ImmutableList<GradeChoice> MostRelevant(int count) =>
        GradeRanking.MostRelevant(Candidates(), _usage.Usage, count, DateTimeOffset.UtcNow);

    /// <summary>
    /// Returns the first match in catalogue order, or null when no grade has that ID.
    /// </summary>
    public GradeChoice? Find(string gradeId) =>
        Candidates().Select(c => c.Choice).FirstOrDefault(g => g.Id == gradeId);

    public ImmutableList<GradeChoice> PublishedAs(string gradeName) =>
        GradeLookup.AllByName(Candidates().Select(c => c.Choice), gradeName);

    public void RecordUsage(string gradeId) => _usage.Record(gradeId);

    public ImmutableList<RecognisedDesignation> RecognisedDesignations() => [];

    public RecognisedDesignation? RecognisedSeriesMember(string query) =>
        StandardMaterials.Concrete.RecognisedKSeries(query);

    public ImmutableList<GradeAlias> Aliases() => [];

    public ConcreteLibraryGrade? Definition(string gradeId) => _libraries.FindGradeById(gradeId);

    // Every library grade, in ascending strength within its library, each tagged with its
    // material domain prior and whether its library is superseded.
    private IEnumerable<GradeCandidate> Candidates()
    {
        foreach (var library in _libraries.GetAllLibraries())
        {
            var document = library.Document();
            // Ascending fck order is the catalogue order that GradeRanking uses to break score
            // ties, so equal scores list weaker grades first within a library.
            foreach (var entry in library.Grades.OrderBy(g => g.Grade.Fck_MPa))
            {
                // A blank or whitespace description yields a null Qualifier.
                yield return new GradeCandidate(
                    new GradeChoice
                    {
                        Id = entry.Id,
                        Name = entry.Grade.Name,
                        Strength_MPa = entry.Grade.Fck_MPa,
                        Library = document,
                        IsCustom = !library.IsBuiltIn,
                        Qualifier = string.IsNullOrWhiteSpace(entry.Grade.Description) ? null : entry.Grade.Description,
                    },
                    FrecencyScorer.ConcretePrior(entry.Grade.Fck_MPa),
                    library.IsSuperseded);
            }
        }
    }

    private void OnLibrariesChanged() => GradesChanged?.Invoke();
}
