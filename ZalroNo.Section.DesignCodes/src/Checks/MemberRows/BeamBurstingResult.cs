using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>
/// One analysed strand group of a beam bursting check.
/// </summary>
public sealed record BeamBurstingGroup(
    string Name,
    string Strands,
    StepExpr Utilisation,
    BeamBurstingResult Result);

/// <summary>
/// Bursting analysed per strand group: a partial utilisation each, the
/// utilisation the worst of them. One group is just a
/// <see cref="BeamBurstingResult"/> - this exists only when there are at
/// least two.
/// </summary>
public sealed record BeamBurstingGroupsResult : IPopupDesignResult
{
    public BeamBurstingGroupsResult(ImmutableArray<BeamBurstingGroup> groups)
    {
        // A single group must be a BeamBurstingResult, so fewer than two groups are rejected here.
        if (groups.Length < 2)
            throw new ArgumentException(
                "Bursting per strand group needs at least two groups; one group is " +
                "a BeamBurstingResult.", nameof(groups));
        Groups = groups;
        // The worst group is worked out once. Groups is immutable, so it stays in step with them.
        _worst = RatioCheck.MaxOf(groups, group => group.Utilisation);
    }

    public ImmutableArray<BeamBurstingGroup> Groups { get; }
    /// <summary>
    /// Governing, UtilizationExpr and UtilizationRatio all come from the same maximum, so they
    /// always describe the same group.
    /// </summary>
    public BeamBurstingGroup Governing => _worst.Governing;
    public Expr UtilizationExpr => _worst.Eta;
    public double UtilizationRatio => _worst.Ratio;

    private readonly GoverningRatio<BeamBurstingGroup> _worst;
}
