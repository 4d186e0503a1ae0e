using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The Eurocode 8.10.2.3(1) comparison of the peak strand tension against a
/// strength: at most the strength when the section is cracked, at least it when
/// it is not.
/// </summary>
internal sealed class AnchorageGate(
  SectionPrestress prestress,
  double peakTension_MPa,
  Expr strength,
  bool Cracked)
{
  /// <summary>Peak strand tension in the member, in MPa: the left side of the comparison.</summary>
  public double PeakTension_MPa { get; } = peakTension_MPa;

  /// <summary>The right side of the comparison.</summary>
  public Expr Strength { get; } = strength;

  /// <summary>The step for the peak strand tension, built once.</summary>
  public StepExpr PeakTension =>
    _peakTension ?? Once(ref _peakTension,
      SectionCheckEngine.PeakTensionOf(prestress, PeakTension_MPa));

  /// <summary>The comparison between them, in whichever direction it holds.</summary>
  public LimitCheck Comparison =>
    _comparison ?? Once(ref _comparison, Cracked
      ? new LimitCheck(Description: "Section cracked", Subject: PeakTension,
          Op: LimitOperator.LessOrEqual, Limit: Strength,
          EurocodeRef: ClauseCitation.Reference("8.10.2.3(1)"))
      : new LimitCheck(Description: "Section uncracked", Subject: PeakTension,
          Op: LimitOperator.GreaterOrEqual, Limit: Strength,
          EurocodeRef: ClauseCitation.Reference("8.10.2.3(1)")));

  /// <summary>
  /// Null until first read, and written only through Once.
  /// </summary>
  private StepExpr? _peakTension;
  private LimitCheck? _comparison;

  /// <summary>
  /// Stores built only if the slot is still null; when another thread got there first, its value is
  /// returned and built is dropped, so every reader sees one instance.
  /// </summary>
  internal static T Once<T>(ref T? slot, T built) where T : class =>
    System.Threading.Interlocked.CompareExchange(ref slot, built, null) ?? built;
}
