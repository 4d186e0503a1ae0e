/*
 * Builds a lookup from bar slot to the material used for that bar in analysis. Bars that are not
 * partly anchored keep the plain steel. Each partly anchored bar gets a SteelBar whose profile is
 * capped by Eurocode 2 anchorage values. Those values come from the bar's cover, its clear
 * spacing, its bond condition, the design strengths and, for a lapped bar, a lap length.
 * LapPartners validates the laps, StraightBonds measures bond geometry, and Anchorage assembles
 * each bar's record.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using MaterialExprs = ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs;

using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Services;

internal static class BarAnchorageMaterials
{
  public static Func<int, Material> For(
    SectionBuildInputs inputs, Steel steel, double gammaC)
  {
    var reinforcement = inputs.Reinforcement;
    var bars = reinforcement.Bars;

    // With every bar fully anchored and no laps, every slot shares the steel, so no outline or
    // Eurocode 2 data is needed.
    if (bars.All(b => b.Anchorage is BarAnchorage.FullyAnchored) && reinforcement.Laps.IsEmpty)
      return _ => steel;

    // Laps are validated before the outline is resolved, so a bad lap fails the build first.
    var partners = LapPartners(reinforcement);

    var geometry = inputs.Geometry;
    var allBarRows = bars.Select(Circle).ToList();
    var bonds = StraightBonds(geometry, allBarRows);
    var law = steel.StressStrainProfile;
    // Partly anchored bars need f_yk and gamma_S from the Eurocode 2 law, and a law without them
    // stops the build.
    var eurocode2 = law.Eurocode2
      ?? throw new SectionConstructionException(
        "A partly anchored bar needs the Eurocode 2 design yield strength of its steel law.");
    var f_yd = MaterialExprs.Fyd(eurocode2.F_yk, eurocode2.GammaS);
    var f_ctd = DesignTensileStrength(inputs.ConcreteGrade, gammaC, inputs.DesignCode.CreateDesignCode().NationalAnnex);

    // The slot is the bar's zero-based index, and anchorage records number bars from one, so slot
    // 0 becomes bar 1.
    var materials = bars
      .Select((bar, slot) => bar.Anchorage is not BarAnchorage.PartlyAnchored pa
        ? (Material)steel
        : new SteelBar(new AnchorageCappedBarProfile(
            law, Anchorage(bar, slot + 1, pa.AnchoredLength, partners.Contains(bar.Id), bonds(Circle(bar)), f_yd, f_ctd))))
      .ToArray();

    // The function indexes the array directly, so a slot outside the bar list throws.
    return slot => materials[slot];
  }

  public static CalcValue<UnitsNet.Pressure> DesignTensileStrength(
    ConcreteGrade grade, double gammaC, ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex na) =>
    EC2BarAnchorage.DesignTensileStrength(UnitsNet.Pressure.FromMegapascals(grade.Fctk005_MPa.Value), gammaC, na.AlphaCT);

  public static Func<BeamBar, StraightBarBond> StraightBonds(
    GeometryState geometry, IReadOnlyList<BeamBar> bars)
  {
    var surface = SectionConcreteSurface.For(geometry)
      ?? throw new SectionConstructionException(
        "A partly anchored bar needs the section's concrete outline for its cover, and this outline does not resolve.");
    var envelope = SectionConcreteSurface.OutlineOf(geometry).EnvelopeInternal;
    // The outline is in metres. For example, with MinY -0.25 the bottom is -250 mm, and a bar
    // centred at -200 mm sits 50 mm above it for the Figure 8.2 bond condition.
    var bottom_mm = envelope.MinY * 1000;
    var depth = UnitsNet.Length.FromMillimeters((envelope.MaxY - envelope.MinY) * 1000);

    return bar => new StraightBarBond(
      UnitsNet.Length.FromMillimeters(surface.Clearance_mm(bar.Centre.X.Millimeters, bar.Centre.Y.Millimeters, bar.Diameter.Millimeters)),
      ClearSpacing(bar, bars),
      BarBondCondition.FromFigure82(depth, UnitsNet.Length.FromMillimeters(bar.Centre.Y.Millimeters - bottom_mm)));
  }

  private static BeamBar Circle(ReinforcementBarState bar) =>
    new(new DomainObjects.Geometry.Point(
      UnitsNet.Length.FromMillimeters(bar.X), UnitsNet.Length.FromMillimeters(bar.Y)),
      UnitsNet.Length.FromMillimeters(bar.Diameter));

  private static HashSet<Guid> LapPartners(ReinforcementState reinforcement)
  {
    var partlyAnchored = reinforcement.Bars
      .Where(b => b.Anchorage is BarAnchorage.PartlyAnchored)
      .Select(b => b.Id)
      .ToHashSet();

    var partners = new HashSet<Guid>();
    foreach (var lap in reinforcement.Laps)
    {
      // Each lap must pair two distinct, partly anchored bars; a bar named in several laps is
      // recorded once.
      if (lap.First == lap.Second || !partlyAnchored.Contains(lap.First) || !partlyAnchored.Contains(lap.Second))
        throw new SectionConstructionException(
          "A lap pairs two different partly anchored bars; this one names a bar that is fully anchored or not in the section.");
      partners.Add(lap.First);
      partners.Add(lap.Second);
    }
    return partners;
  }

  private static BarAnchorageAtSection Anchorage(
    ReinforcementBarState bar, int number, UnitsNet.Length anchoredLength, bool lapped,
    StraightBarBond bond, CalcValue<UnitsNet.Pressure> f_yd, CalcValue<UnitsNet.Pressure> f_ctd)
  {
    var diameter = UnitsNet.Length.FromMillimeters(bar.Diameter);
    // The clear spacing enters the cover dimension only when another bar exists; a lone bar uses
    // its cover alone.
    var cover = bond.ClearSpacing is { } clearSpacing
      ? EC2BarAnchorage.CoverDimension(bond.Cover, clearSpacing, number)
      : EC2BarAnchorage.CoverDimension(bond.Cover, number);
    var derived = EC2BarAnchorage.For(diameter, f_yd, f_ctd, bond.Condition, cover, number);

    var anchored = EC2BarAnchorage.AnchoredLength(anchoredLength, number);
    // Only a lapped bar carries a lap length, and that length is derived from its tension
    // anchorage length.
    BarLapping lapping = lapped
      ? new BarLapping.Lapped(EC2BarAnchorage.LapLength2023(derived.Tension, diameter, number))
      : new BarLapping.NotLapped();

    return new BarAnchorageAtSection(number, diameter, anchored,
      derived.Tension, derived.Compression,
      EC2BarAnchorage.TensionCap(anchored, f_yd, derived.Tension, number),
      EC2BarAnchorage.CompressionCap(anchored, f_yd, derived.Compression, number),
      lapping);
  }

  private static UnitsNet.Length? ClearSpacing(BeamBar bar, IReadOnlyList<BeamBar> bars)
  {
    // A gap is the centre distance minus the sum of the two radii, clamped at zero. For example,
    // centres 50 mm apart with 16 and 20 mm bars give 50 − 18 = 32 mm. The bar itself and
    // zero-diameter bars are skipped.
    var gaps = bars
      .Where(other => other != bar && other.Diameter > UnitsNet.Length.Zero)
      .Select(other => Math.Max(0.0,
        Math.Sqrt(
          Math.Pow((other.Centre.X - bar.Centre.X).Millimeters, 2) +
          Math.Pow((other.Centre.Y - bar.Centre.Y).Millimeters, 2))
        - (other.Diameter + bar.Diameter).Millimeters / 2.0))
      .ToList();
    // Null selects the cover-only dimension.
    return gaps.Count == 0 ? null : UnitsNet.Length.FromMillimeters(gaps.Min());
  }
}
