using System.Collections.Immutable;
using ZalroNo.Section.Materials.Models;

namespace ZalroNo.Section.Materials.Services;

/// <summary>Name lookups over concrete-grade catalogue entries.</summary>
public static class GradeLookup
{
    /// <summary>
    /// Every grade published as <paramref name="gradeName"/>, ordinal (case-insensitive),
    /// in catalogue order. For import-time raw-literal validation.
    /// </summary>
    public static ImmutableList<GradeChoice> AllByName(IEnumerable<GradeChoice> grades, string gradeName) =>
        ImmutableList.Create([.. grades.Where(g => string.Equals(g.Name, gradeName, StringComparison.OrdinalIgnoreCase))]);

    /// <summary>
    /// True when there is exactly one match, or when every match is non-custom and has the
    /// same Strength_MPa as the first.
    /// </summary>
    public static bool AreOneMaterial(IReadOnlyList<GradeChoice> matches) => matches switch
    {
        { Count: 0 } => false,
        { Count: 1 } => true,
        [var first, ..] => matches.All(g => !g.IsCustom && g.Strength_MPa.Equals(first.Strength_MPa)),
    };
}
