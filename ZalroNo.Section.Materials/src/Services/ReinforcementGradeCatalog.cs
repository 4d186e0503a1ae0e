using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// The reinforcement grade catalogue the Materials Ribbon's Grade drop-downs
/// read: the one built-in library (every standard's rows, tagged with the
/// standard they are printed in) followed by the engineer's own grades,
/// ranked by the blended relevance score (see <see cref="FrecencyScorer"/>).
/// </summary>
public sealed class ReinforcementGradeCatalog : IGradeCatalog
{
    /// <summary>The library name an engineer's own grade is published in when
    /// it cites no standard of its own; non-blank by construction.</summary>
    public const string CustomSectionName = "Custom Grades";

    /// <summary>The separator between a grade's qualifier fields
    /// (ductility class / bond type, or the engineer's free-text
    /// description).</summary>
    private const string QualifierSeparator = ", ";

    /// <summary>The library every engineer's own grade is offered under.</summary>
    private static MaterialLibrary TheEngineersOwn { get; } = new()
    {
        Id = "custom-reinforcement",
        Name = CustomSectionName,
        Description = "Grades defined on this machine.",
        Region = "Custom",
        Flag = null,
        IsBuiltIn = false,
    };

    private readonly SteelGradeService _grades;
    private readonly GradeUsageService _usage;

    /// <summary>
    /// Raised after the set of grades or their recorded usage changes.
    /// </summary>
    public event Action? GradesChanged;

    public ReinforcementGradeCatalog(SteelGradeService grades, GradeUsageService usage)
    {
        _grades = grades;
        _usage = usage;
        // Both sources relay through the one handler, so a listener cannot tell a grade edit from
        // a usage record. Nothing here unsubscribes, so the two services keep this catalogue
        // reachable.
        _grades.GradesChanged += OnGradesChanged;
        _usage.UsageChanged += OnGradesChanged;
    }

    /// <inheritdoc/>
    public ImmutableList<GradeChoice> AllGrades() =>
        [.. Candidates().Select(c => c.Choice)];

    /// <inheritdoc/>
    /// <remarks>
    /// The ranking is <see cref="GradeRanking"/>'s, fed with the recorded usage.
    /// </remarks>
    public ImmutableList<GradeChoice> MostRelevant(int count) =>
        GradeRanking.MostRelevant(Candidates(), _usage.Usage, count, DateTimeOffset.UtcNow);

    /// <inheritdoc/>
    public GradeChoice? Find(string gradeId) =>
        Candidates().Select(c => c.Choice).FirstOrDefault(g => g.Id == gradeId);

    /// <inheritdoc/>
    public ImmutableList<GradeChoice> PublishedAs(string gradeName) =>
        GradeLookup.AllByName(Candidates().Select(c => c.Choice), gradeName);

    /// <inheritdoc/>
    public void RecordUsage(string gradeId) => _usage.Record(gradeId);

    /// <summary>Always <c>null</c>: no query names a series member in the
    /// reinforcement catalogue.</summary>
    public RecognisedDesignation? RecognisedSeriesMember(string query) => null;

    /// <summary>The grade names the standards print that no longer match the
    /// grade they stand for.</summary>
    public ImmutableList<GradeAlias> Aliases() =>
        [.. StandardMaterials.Reinforcement.Aliases];

    /// <summary>The designation forms the standards print for a grade ZalroNo
    /// recognises — "CA-50", "B 500C", "50 ksi", "500 MPa" — each aimed at its
    /// own grade, including a synthesised grade the catalogue never lists.</summary>
    public ImmutableList<RecognisedDesignation> RecognisedDesignations() =>
        [.. StandardMaterials.Reinforcement.RecognisedDesignations.Select(r => r.Designation)];

    /// <summary>The library grade, built-in or the engineer's own, whose id is
    /// <paramref name="gradeId"/>, or <c>null</c>.</summary>
    public SteelLibraryGrade? Definition(string gradeId) =>
        _grades.GetAllGrades().FirstOrDefault(g => g.Id == gradeId);

    /// <summary>The recognised reinforcement whose designation is
    /// <paramref name="designation"/>, or <c>null</c>.</summary>
    public RecognisedReinforcement? RecognisedDefinition(string designation) =>
        StandardMaterials.Reinforcement.RecognisedDesignations
            .FirstOrDefault(r => r.Designation.Designation == designation);

    /// <summary>
    /// Every grade the library catalogue recognises — the built-in library then
    /// the engineer's own — each with its scoring prior. The built-in grade name
    /// is compared against <see cref="StandardMaterials.Reinforcement.Default"/>'s
    /// name, the one grade that carries the reference prior.
    /// </summary>
    private IEnumerable<GradeCandidate> Candidates()
    {
        // Candidates is an iterator, so every query reads the services' current lists afresh.
        var defaultGradeName = StandardMaterials.Reinforcement.Default.Name;

        // Built-in grades always come first and custom grades after, which fixes the order of
        // AllGrades and of ties in Find.
        foreach (SteelLibraryGrade grade in _grades.GetBuiltInGrades())
        {
            // A built-in grade must name its standard. The throw happens during enumeration, so it
            // surfaces from whichever public query is iterating.
            MaterialLibrary library = grade.Library ?? throw new InvalidOperationException(
                $"The built-in reinforcement grade {grade.Grade.Name} names no standard it is published in.");
            // The reference prior is matched by name only, so every built-in row sharing the
            // default's name, in whatever standard, gets it.
            yield return new GradeCandidate(
                Choice(grade, library),
                FrecencyScorer.ReinforcementPrior(grade.Grade.Fyk_MPa, grade.Grade.Name == defaultGradeName),
                library.IsSuperseded);
        }

        // Custom grades never carry the reference prior, even when named like the default. All of
        // them share the one custom library's superseded flag.
        foreach (SteelLibraryGrade grade in _grades.GetCustomGrades())
            yield return new GradeCandidate(
                Choice(grade, TheEngineersOwn),
                FrecencyScorer.ReinforcementPrior(grade.Grade.Fyk_MPa, false),
                TheEngineersOwn.IsSuperseded);
    }

    /// <summary>
    /// The choice a library grade is offered as: the grade's own id, the name
    /// the standard prints, stated strength, the library it is published in,
    /// whether it is the engineer's own, and the folded qualifier label.
    /// </summary>
    /// <remarks>
    /// For a built-in grade the label holds the row's ductility class and bond
    /// type; for an engineer's own grade it is the free-text description
    /// instead, falling back to the ductility class and bond type when the
    /// engineer wrote none.
    /// </remarks>
    private static GradeChoice Choice(SteelLibraryGrade grade, MaterialLibrary library) => new()
    {
        Id = grade.Id,
        Name = grade.Grade.Name,
        Strength_MPa = grade.Grade.Fyk_MPa,
        Library = library,
        IsCustom = !library.IsBuiltIn,
        Qualifier = Qualifier(grade),
    };

    /// <summary>
    /// Built-in grades always show ductility and bond, even when they have a description. A
    /// whitespace-only custom description counts as none.
    /// </summary>
    private static string Qualifier(SteelLibraryGrade grade) => grade.IsBuiltIn
            || string.IsNullOrWhiteSpace(grade.Grade.Description)
        ? Projections.GradeWording.DuctilityShort(grade.Grade.Ductility)
            + QualifierSeparator + Projections.BondTypeCopy.Short(grade.Grade.Bond)
        : grade.Grade.Description!;

    /// <summary>
    /// Relays a change of the grade service's <c>GradesChanged</c> or the usage
    /// ledger's <see cref="Services.GradeUsageService.UsageChanged"/> to this
    /// catalogue's <see cref="GradesChanged"/> listeners.
    /// </summary>
    private void OnGradesChanged() => GradesChanged?.Invoke();
}
