using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// EN 1168 Annex G: the hollow core's fire axis distance check. It is read from the critical temperature of its strands
/// and, optionally, of its bars.
/// </summary>
public static class HollowCoreFireAxisDistance
{
  /// <summary>
  /// The axis distance reading of the strands and, where given, of the bars against the fire demand.
  /// </summary>
  /// <param name="duration">The fire resistance class being checked.</param>
  /// <param name="strands">The strands, each with its axis distance and area.</param>
  /// <param name="a50">
  /// The depth that caps the levels read. Levels above it are read at it. Null reads every level where it lies.
  /// </param>
  /// <param name="demand">The bending moment and its normal force in fire.</param>
  /// <param name="f_pk"><c>f_pk</c>.</param>
  /// <param name="f_p01k"><c>f_p0,1k</c>.</param>
  /// <param name="gamma_s"><c>γ_s,fi</c>.</param>
  /// <param name="bars">Optional Annex G.2 ordinary reinforcement, read as a second steel kind.</param>
  /// <returns>
  /// With bars, the front of the bar and strand readings. Otherwise, the strand reading. Null when no critical
  /// temperature can be read.
  /// </returns>
  public static FireAxisDistanceResult? Check(
    FireDuration duration,
    IReadOnlyList<FireStrand> strands,
    Length? a50,
    FireBendingDemand demand,
    Pressure f_pk, Pressure f_p01k,
    double gamma_s,
    HollowCoreFireBars? bars = null)
  {
    // Every reading needs at least one strand level; an empty list is rejected rather than read as
    // no steel.
    if (strands.Count == 0)
      throw new ArgumentException(
        "The row owes a strand in the lower half before it reaches here.", nameof(strands));

    // Bars count only when given with at least one level; null or empty bars read the strands
    // alone.
    var withSteel = bars?.Levels is { Count: > 0 };

    // The strands take the subscript "p" only when bars are read too, so the two steel kinds stay
    // apart in the report.
    var strandResult = Steel(levels: [.. strands.Select(s => new FireSteelLevel(s.A, s.A_p))],
      new FireSteel.Prestressing(f_pk, f_p01k),
      premise: "$M_{Ed,fi}/M_{Rd}$ stands for $(E_{d,fi}/E_d)\\cdot(A_{p,req}/A_{p,prov})$, equal under the unchanged internal lever arm EN 1168 G.1.2 takes in fire.",
      notation: FireSteelNotation.Strands(withSteel ? "p" : null),
      noun: "strand");

    // Without bars, the strand reading is returned as it is, null included.
    if (!withSteel || strandResult is null)
      return strandResult;

    // withSteel holds only when bars is not null, so bars can be dereferenced here.
    var barFolded = Steel(bars!.Levels, new FireSteel.Reinforcing(bars.F_yk),
      premise: "$M_{Ed,fi}/M_{Rd}$ stands for $(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, equal under an unchanged internal lever arm.",
      notation: FireSteelNotation.Bars("s"),
      noun: "bar");
    // Once bars are given, both kinds must yield a critical temperature. A bar reading of null
    // drops the strand reading too.
    if (barFolded is null)
      return null;

    // The bar reading comes before the strand reading in the front.
    return FireAxisDistanceResult.Front([barFolded, strandResult], []);

    // One steel kind's G.1 reading, or null.
    FireAxisDistanceResult? Steel(
      IReadOnlyList<FireSteelLevel> levels, FireSteel steel,
      string premise, FireSteelNotation notation, string noun)
    {
      // A demand or steel that yields no critical temperature ends this kind's reading with null.
      if (FireAxisDistance.CriticalTemperature(demand, steel, gamma_s, premise, notation) is not { } critical)
        return null;

      // Table G.1 is always read for a simply supported slab. The tabulated distance is shifted by
      // the critical temperature against the R 30 table.
      return FireAxisDistance.Check(
        FireSlabTable.A_tab(duration, SupportCondition.SimplySupported),
        new FireAxisAdjustment.ByCriticalTemperature(critical, FireSlabTable.A_R30()),
        Levels(levels, a50, noun), notation);
    }
  }

  /// <summary>
  /// The levels that are read. When <c>a₅₀</c> is given, every level above it is merged into one level at <c>a₅₀</c>.
  /// That level carries their total area and a note that names them. Otherwise, the levels stay as they are.
  /// </summary>
  private static List<FireSteelLevel> Levels(IReadOnlyList<FireSteelLevel> levels, Length? a50, string noun)
  {
    // Only levels strictly above a₅₀ are merged; a level exactly at a₅₀ stays on its own.
    if (a50 is { } limit && levels.Where(s => s.A > limit).ToList() is { Count: >= 1 } band)
    {
      var below = new List<FireSteelLevel>();
      below.AddRange(levels.Where(s => s.A <= limit));
      // The merged level sums the band's areas. Example: a₅₀ = 50 mm with levels at 55 and 60 mm
      // of 100 mm² each gives one level at 50 mm with 200 mm².
      below.Add(new(limit, Area.FromSquareMillimeters(band.Sum(s => s.Area.SquareMillimeters)))
      {
        Annotation = HollowCoreFireCopy.ReadAtA50(band.Count, band.Select(s => s.A.Millimeters), noun),
      });
      return below;
    }

    // A fresh list is returned in both branches.
    return [.. levels];
  }
}
