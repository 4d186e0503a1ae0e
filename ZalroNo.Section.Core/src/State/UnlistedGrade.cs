using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A grade that is not -- or not uniquely -- named by a grade
/// in the library, described once for every setting that can be
/// left on one: the name kept showing, why it does not read as
/// any library grade, and the spoken state.
/// </summary>
public sealed record UnlistedGrade
{
    /// <summary>
    /// Private, so only the two factories make one, and each always pairs its full explanation with
    /// its spoken form. Record equality compares all three, so the same name left for a different
    /// reason is a different value.
    /// </summary>
    private UnlistedGrade(string name, string explanation, string spoken) =>
        (Name, Explanation, Spoken) = (name, explanation, spoken);

    /// <summary>
    /// A grade that no grade in the library is named as, so the
    /// value stays what was entered rather than quietly becoming
    /// some other grade.
    /// </summary>
    public static UnlistedGrade NotInLibrary(string name) =>
        new(name,
            GradeLibraryCopy.NoGradeIsNamed(name),
            "not in your grade library");

    /// <summary>
    /// A grade that shares its name with more than one grade in
    /// the library, so reading it off as either one is a guess rather
    /// than a conversion -- see
    /// <see cref="GradeLibraryCopy.MoreThanOneGradeIsNamed"/>.
    /// </summary>
    public static UnlistedGrade SharedName(string name) =>
        new(name,
            GradeLibraryCopy.MoreThanOneGradeIsNamed(name),
            "named by more than one grade in your library");

    /// <summary>
    /// The name kept showing.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Why no library grade earns the name the grade was left
    /// carrying, in full so a definition hover can say it whole.
    /// </summary>
    public string Explanation { get; }

    /// <summary>
    /// The same reason, brief enough to be read out.
    /// </summary>
    public string Spoken { get; }
}
