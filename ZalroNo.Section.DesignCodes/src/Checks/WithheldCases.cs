using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks.Copy;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The (case, outcome) pairs the check withheld from a table row.
/// <see cref="Caveat"/> is phrased per row; <see cref="ExclusionCaveat"/>
/// is phrased once per cause, naming the cases it withheld.
/// </summary>
public sealed record WithheldCases(ImmutableArray<(string Case, SlsCaseOutcome.Withheld Outcome)> Cases)
{
    public string Caveat => SlsCaseOutcome.Withheld.RowCaveatOf(Cases);

    /// <summary>
    /// One caveat per cause, grouped by the outcome's runtime type; the first outcome's Cause text
    /// stands for every case in its group.
    /// </summary>
    public string ExclusionCaveat =>
        SlsStressCopy.UtilisationExcludes(
            [.. Cases
                .GroupBy(c => c.Outcome.GetType())
                .Select(cause => (
                    CaseNames.EachOnce(cause.Select(c => c.Case)),
                    cause.First().Outcome.Cause))]);

    /// <summary>
    /// Duplicates are dropped by (case, cause type), so a case withheld for two different causes is
    /// kept once for each.
    /// </summary>
    public static WithheldCases Union(IEnumerable<WithheldCases> rows) =>
        new(rows.SelectMany(row => row.Cases)
            .DistinctBy(c => (c.Case, c.Outcome.GetType()))
            .ToArray()
            .ToImmutableArray());
}
