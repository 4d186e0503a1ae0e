using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A set of not-checked findings that share one reason, each reason over a
/// table of its checks (each at the stages it hangs at).
/// </summary>
public sealed record NotCheckedGroupViewModel(
    string Reason,
    ImmutableArray<NotCheckedRowViewModel> Rows)
{
    /// <summary>
    /// Gets the not-checked groups over a whole section's folded rows,
    /// each check listed with the places its findings sit at.
    /// </summary>
    internal static ImmutableArray<NotCheckedGroupViewModel> Of(
        ImmutableArray<GoverningRow> folded) =>
        Grouped(folded, WhereOf);

    /// <summary>
    /// Gets the not-checked groups over one joint's folded rows. The groups
    /// carry no place.
    /// </summary>
    internal static ImmutableArray<NotCheckedGroupViewModel> AtOneStage(
        ImmutableArray<GoverningRow> folded) =>
        Grouped(folded, _ => "");

    /// <summary>
    /// Gets the not-checked groups, one per reason, each over its checks
    /// with the stages every place gives (none, for a member-scope check).
    /// </summary>
    private static ImmutableArray<NotCheckedGroupViewModel> Grouped(
        ImmutableArray<GoverningRow> folded,
        System.Func<GoverningPlace, string> where) =>
        folded
            .GroupBy(row => DesignCheckNarrativeProjection.EmptyStateMessage(
                row.Check.Status, row.Check.Disclosure))
            .Select(byReason => new NotCheckedGroupViewModel(
                byReason.Key,
                byReason
                    .GroupBy(row => row.Check.DisplayName)
                    .Select(byCheck => NotCheckedRowViewModel.Of(
                        byCheck.Key,
                        byCheck.First().Check.Ec2Paragraph,
                        byCheck.Select(row => where(row.Place))
                            .Where(stage => stage.Length > 0).Distinct()
                            .ToImmutableArray(),
                        byReason.Key))
                    .ToImmutableArray()))
            .ToImmutableArray();

    /// <summary>
    /// Gets where a finding's place sits, in the controls' vocabulary: the
    /// stage's description, or Member for a member-scope finding.
    /// </summary>
    internal static string WhereOf(GoverningPlace place) => place switch
    {
        GoverningPlace.AtSection at => ResultText.Stage(at.Stage),
        GoverningPlace.OncePerMember => "Member",
    };
}
