using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Description of how the rigidity of a section decreases once the concrete cracks in tension.
/// </summary>
[SuppressMessage(
  "Design",
  "CA1034:Nested types should not be visible",
  Justification = "The nested cases enumerate the distinct reasons the post-crack rigidity differs")]
public abstract record CrackedRigidity
{
  /// <summary>
  /// The constructor is private so only the nested records can derive from this type. The six cases
  /// are then the only possible values, and a switch handling each of them covers every non-null
  /// CrackedRigidity. Adding a case means revisiting every such switch.
  /// </summary>
  private CrackedRigidity()
  { }

  /// <summary>
  /// The moment-curvature relationship kinks at a well-defined knee and the rigidity changes there.
  /// </summary>
  /// <param name="Knee">The knee of the bilinear idealisation.</param>
  public sealed record AtKnee(MomentCurvatureKneePoint Knee)
    : CrackedRigidity;

  /// <summary>
  /// The steel yields before the cracking moment is reached.
  /// </summary>
  public sealed record SteelYieldsBelowTheCrackingMoment
    : CrackedRigidity;

  /// <summary>
  /// The strand reaches its anchorage cap before the cracking moment is reached.
  /// </summary>
  public sealed record StrandReachesItsAnchorageCapBelowTheCrackingMoment
    : CrackedRigidity;

  /// <summary>
  /// A reinforcing bar reaches its anchorage cap before the cracking moment is reached.
  /// </summary>
  public sealed record BarReachesItsAnchorageCapBelowTheCrackingMoment
    : CrackedRigidity;

  /// <summary>
  /// The section fails without exceeding the cracking moment, so there is no knee.
  /// </summary>
  public sealed record FailsWithoutExceedingTheCrackingMoment
    : CrackedRigidity;

  /// <summary>
  /// The cracked rigidity has not been resolved for this section.
  /// </summary>
  public sealed record Unsolved
    : CrackedRigidity;
}
