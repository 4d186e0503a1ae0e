using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// The cracking-proximity expression paired with the reinforcement tension it measures.
/// </summary>
/// <param name="Eta">The cracking-proximity expression η.</param>
/// <param name="PeakTension">The peak reinforcement tension paired with η.</param>
public sealed record CrackingProximity(StepExpr Eta, StepExpr PeakTension);
