/*
 * Immutable value describing a flange's transverse bars by diameter, spacing and grade, with a
 * text label built from them.
 */
namespace ZalroNo.Section.Core.State;

using DomainObjects.Materials;

public sealed record FlangeTransverseReinforcementState
{
    public required double Diameter { get; init; }

    public required double Spacing { get; init; }

    public required ReinforcementGrade Grade { get; init; }

    /// <summary>
    /// Invariant culture with "0.##" prints 12.0 as "12" and 8.5 as "8.5" on any locale.
    /// </summary>
    public string Label => $"Ø{Diameter.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} " +
                          $"s{Spacing.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} " +
                          $"{Grade.Name}";
}
