using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// An arm of the Eurocode 8.10.2.3(1) disjunction, with the design actions at
/// cracking and their utilization; <see cref="Step"/> is the node for it.
/// </summary>
internal abstract record CrackingArm(
  UlsDesignActions AtCracking,
  double AtCrackingUtilization)
{
  /// <summary>
  /// The step comparing the shifted design moment at cracking with the
  /// resistance with the strands at their anchorage cap, annotated with whether
  /// cracking is the limit.
  /// </summary>
  public StepExpr Step(PerMetreUnits units, Expr? cappedResistance = null)
  {
    // Resultant of the two design moments in kNm, so sign and direction are dropped: Mx = 30 and
    // My = 40 give 50.
    var shifted = System.Math.Sqrt(
      (AtCracking.Mx.KilonewtonMeters * AtCracking.Mx.KilonewtonMeters)
      + (AtCracking.My.KilonewtonMeters * AtCracking.My.KilonewtonMeters));
    Expr movedDemand = Expr
      .Var("M_Ed,cr", shifted, units.MomentLabel)
      with
      {
        Label = "shifted design moment at cracking",
        Explanation = "The combination's moments and shear scaled, "
          + "$N_{\\mathrm{Ed}}$ held, until "
          + "$\\sigma_{ct}$ reaches $f_{ctk,0.05}$, then moved by the tensile "
          + "force shift.",
      };

    // Without a given resistance, it is back-solved from the utilization so the step's ratio
    // returns it: 50 / 0.8 = 62.5, and 50 / 62.5 = 0.8. A zero utilization gives an infinite
    // resistance for any nonzero moment.
    Expr capped = cappedResistance
      ?? (Expr
        .Var("M_Rd,cap", shifted / AtCrackingUtilization, units.MomentLabel)
        with
        {
          Label = "resistance, strands at anchorage cap",
        });

    return Expr
      .Step(
        "η_cr",
        movedDemand / capped,
        "Strands at their anchorage cap, at the cracking moment",
        UnitConversion.Dimensionless,
        mandatoryDecimals: 2)
      with
      {
        // The annotation follows the arm type alone, not the size of the ratio.
        EurocodeRef = ClauseCitation.Reference("8.10.2.3(1)"),
        Annotation = this is Limit
          ? "Cracking is the limit: once cracked, the end fails with the strands "
              + "at their anchorage cap, so how close the section is to cracking "
              + "counts."
          : "Cracking is not a limit: once cracked, the end still holds with the "
              + "strands at their anchorage cap.",
      };
  }

  /// <summary>Cracking is the limit.</summary>
  public sealed record Limit(
    UlsDesignActions AtCracking,
    double AtCrackingUtilization) :
    CrackingArm(AtCracking, AtCrackingUtilization);

  /// <summary>
  /// Cracking is not the limit: also carries the capped anchorage and the
  /// combination's own actions and utilization.
  /// </summary>
  public sealed record NoLimit(
    UlsDesignActions AtCracking,
    double AtCrackingUtilization,
    StrandAnchorage.Capped Capped,
    UlsDesignActions Own,
    double OwnUtilization) :
    CrackingArm(AtCracking, AtCrackingUtilization);
}
