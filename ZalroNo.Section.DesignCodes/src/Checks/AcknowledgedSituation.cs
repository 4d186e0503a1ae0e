using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// A non-conforming limit state that was accepted. The pair names the <b>situation that was evaluated</b> and the
/// <b>situation the code prescribes instead</b>.
/// </summary>
public sealed record AcknowledgedSituation(LimitState Evaluated, LimitState CodePrescribed)
{
    /// <summary>Whether this row is the given pair of evaluated and code-prescribed situations.</summary>
    public bool Matches(LimitState evaluated, LimitState codePrescribed) =>
        Evaluated == evaluated && CodePrescribed == codePrescribed;
}
