using System.Diagnostics.CodeAnalysis;
using System.Linq;

using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// One strength, as far as the grade list can show it.
/// </summary>
public sealed record GradeChoice
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// This also feeds StrengthLabel: 37.50 shows as "37.5", 500 as "500" and 12.345 as "12.35".
    /// The decimal separator follows the current culture.
    /// </summary>
    public required double Strength_MPa { get; init; }

    /// <summary>
    /// The strength as text: up to two decimals, trailing zeros dropped.
    /// </summary>
    public string StrengthLabel => Strength_MPa.ToString("0.##");

    /// <summary>
    /// Only the two EN 1992-1-1 library ids make IsDesignCodeStandard true.
    /// </summary>
    public required MaterialLibrary Library { get; init; }

    public required bool IsCustom { get; init; }

    /// <summary>
    /// Whether the strength comes from one of the design-code libraries (EN 1992-1-1 concrete
    /// or reinforcement).
    /// </summary>
    public bool IsDesignCodeStandard =>
        Library.Id is "eurocode-en-1992-1-1" or "eurocode-en-1992-1-1-reinforcement";

    /// <summary>
    /// What distinguishes this grade's natural strength from another grade's sharing it.
    /// Reinforcement is not unique to a strength (S500A and S500B both state 500), so a
    /// strength alone does not point at one grade.
    /// </summary>
    public string Qualifier { get; init; }
}
