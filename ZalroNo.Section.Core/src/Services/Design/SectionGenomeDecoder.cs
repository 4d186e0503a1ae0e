using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The section a genome names.</summary>
public static class SectionGenomeDecoder
{
  /// <returns>
  /// The section the genome names, with its bars seated at the cover its thickest bar needs.
  /// </returns>
  public static DecodedSection Decode(SectionGenome genome, SectionGenomeBounds bounds, SectionDecodeContext context)
  {
    var geometry = bounds.Geometry(genome.Geometry);

    // An engineer-pinned link: the cage is built first, and the bars are seated at the cover of that link.
    if (LinkGeneScale.Diameter_mm(genome.LinkDiameter) is {} linkDiameter_mm)
    {
      var stirrups = Cage(genome, linkDiameter_mm, context);
      var barCover_mm = bounds.BarCover_mm(genome, context.Cover.ForStirrup(linkDiameter_mm));

      // When the outermost bar asks for a deeper cover than the link does, the section is decoded again at that cover.
      var section = DecodeHoop(genome, geometry, barCover_mm, stirrups);

      // The section is only ever re-decoded deeper, never shallower. The thickest bar comes from
      // the first pass, and the second pass is not measured again.
      if (Thickest(section) is {} thickest && bounds.BarCover_mm(genome, context.Cover.ForOutermostBar(thickest)) > barCover_mm)
        section = DecodeHoop(genome, geometry, bounds.BarCover_mm(genome, context.Cover.ForOutermostBar(thickest)), stirrups);

      // Legs are counted from the final seated section, and the genome's extra legs are added on
      // top of that floor.
      return WithLegs(section, genome, context);
    }

    // A free link: the links are parked, a draft is decoded at the smallest link's cover,
    // and the section is decoded again at the cover its thickest bar needs.
    var pending = bounds.WithLinksParked(genome);
    var draft = DecodeHoop(pending, geometry, bounds.BarCover_mm(pending, context.Cover.ForStirrup(LinkGeneScale.SmallestLink_mm)), StirrupState.EmptyFor(context.MemberType));

    // Thickest is null only when all three steel groups are null. With no bars, the draft at the
    // smallest link's cover is the result.
    if (Thickest(draft) is not { } thickestBar)
      return draft;

    // The final cover follows the draft's thickest bar alone. Its links stay parked and empty, and
    // no legs are added.
    return DecodeHoop(
      pending, geometry,
      bounds.BarCover_mm(pending, context.Cover.ForOutermostBar(thickestBar)),
      StirrupState.EmptyFor(context.MemberType));

    // Only a circle is ring-decoded; every other shape is laid out along its edges.
    DecodedSection DecodeHoop(SectionGenome genes, GeometryState shape, double cover_mm, StirrupState links) =>
      shape.Match<DecodedSection>(
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        circle => DecodeRing(genes, circle, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context),
        _ => DecodeEdges(genes, shape, cover_mm, links, context));
  }

  /// <summary>The largest bar diameter over the bottom, top and side steel.</summary>
  private static double? Thickest(DecodedSection section) =>
    new[] { section.Bottom.Diameter_mm, section.Top.Diameter_mm, section.Side.Diameter_mm }.Max();

  /// <summary>
  /// Closed links need the engineer's column zone, and a context without one throws.
  /// </summary>
  private static StirrupState Cage(SectionGenome genome, double linkDiameter_mm, SectionDecodeContext context) =>
    StirrupState.EmptyFor(context.MemberType)
      .Enable()
      .Match<StirrupState>(
        link => link with
        {
          ColumnZone = context.ColumnZone ?? throw new UnreachableException(
            "A closed link's search carries the engineer's column zone (StirrupState.ColumnZoneOf)."),
        },
        links => links)
      with
      {
        // The bend diameter follows the pinned link diameter, and seating the bars in the bends
        // depends on it.
        Diameter = linkDiameter_mm,
        Spacing = LinkGeneScale.Spacings_mm[genome.LinkSpacing],
        Grade = context.LinkGrade,
        BendDiameter = StirrupState.DefaultBendDiameterForStirrup(linkDiameter_mm),
        Cover = context.LinkCover,
      };

  private static DecodedSection WithLegs(DecodedSection section, SectionGenome genome, SectionDecodeContext context) =>
    section with
    {
      Stirrups = LinkLegFloor.WithLegs(
        section.Geometry, section.Stirrups,
        LinkLegFloor.Legs(section.Geometry, section.Reinforcement, section.Stirrups, context) + genome.LinkLegs),
    };

  /// <summary>The edge-reinforced section the genome names.</summary>
  /// <param name="genome">The genome to decode.</param>
  /// <param name="geometry">The section's geometry.</param>
  /// <param name="cover_mm">The cover the bar runs are laid out at.</param>
  /// <param name="stirrups">The link state the bars are seated in.</param>
  /// <param name="context">The engineer's cover, steel grade, and link settings.</param>
  private static DecodedSection DecodeEdges(
    SectionGenome genome,
    GeometryState geometry,
    double cover_mm,
    StirrupState stirrups,
    SectionDecodeContext context)
  {
    // The corner floor depends on the link gene, so a pinned link and a parked one can give
    // different floors.
    var floor = EdgeFloor.Corners(genome.LinkDiameter);
    var bottom = floor.Detail(SectionBarRuns.Bottom(geometry, cover_mm), genome.BottomRungAboveTheFloor, genome.Bias);
    var top = floor.Detail(SectionBarRuns.Top(geometry, cover_mm), genome.TopRungAboveTheFloor, genome.Bias);

    // Side bars span between the highest bottom bar and the lowest top bar, so they never overlap
    // those layers. For example, bottom bars at Y 50 and top bars at Y 450 give a side span from
    // 50 to 450. An empty layer falls back to cover from its own face.
    var side = ReinforcementDetailer.Detail(
      SectionBarRuns.Sides(
        geometry,
        cover_mm,
        bottom.Bars.IsEmpty ? cover_mm : bottom.Bars.Max(b => b.Y),
        top.Bars.IsEmpty ? geometry.OverallHeight - cover_mm : top.Bars.Min(b => b.Y)),
      genome.SideRung,
      genome.Bias);

    // The order bottom, top, side fixes the index each bar's seat is read back by.
    var bars = bottom.Bars.AddRange(top.Bars).AddRange(side.Bars);

    // The cage is built without bars, so it depends only on the links, the shape and the link
    // cover.
    var cage = StirrupCage.For(
      stirrups,
      geometry,
      ReinforcementState.Empty,
      context.Cover.RequiredLinkCover_mm(stirrups.Diameter));

    // Bars takes bends[i] for bar i, so InTheBendsOf must return one seat per bar, in the order
    // bars was built.
    var bends = BarSeat.InTheBendsOf(
      cage,
      stirrups.BendDiameter,
      bars.Select(b => (b.X, b.Y, b.Diameter)).ToImmutableArray());

    return new DecodedSection
    {
      Genome = genome with
      {
        // Normalized to what was built.
        BottomRungAboveTheFloor = floor.GeneAboveTheFloor(bottom),
        TopRungAboveTheFloor = floor.GeneAboveTheFloor(top),
        SideRung = side.BuiltRung,
      },
      Geometry = geometry,
      Reinforcement = ReinforcementState.Empty with
      {
        DefaultDiameter = bottom.Diameter_mm ?? top.Diameter_mm ?? side.Diameter_mm ?? ReinforcementState.Empty.DefaultDiameter,
        DefaultSteelGrade = context.SteelGrade,
        Bars = bars.Select((b, i) => ReinforcementBarState.Create(bends[i].Item1, bends[i].Item2, b.Diameter)).ToImmutableList(),
      },
      Stirrups = stirrups,
      Bottom = bottom,
      Top = top,
      Side = side,
    };
  }

  /// <summary>The ring-reinforced circular section the genome names.</summary>
  /// <param name="genome">The genome to decode.</param>
  /// <param name="geometry">The circle.</param>
  /// <param name="cover_mm">The cover the ring is laid out at.</param>
  /// <param name="stirrups">The link state of the section.</param>
  /// <param name="context">The engineer's cover, steel grade, and link settings.</param>
  private static DecodedSection DecodeRing(
    SectionGenome genome,
    CircularGeometryState geometry,
    double cover_mm,
    StirrupState stirrups,
    SectionDecodeContext context)
  {
    // The ring reads the bottom rung gene, and its bars keep their run positions without being
    // seated in link bends.
    var ring = ReinforcementDetailer.Detail(
      SectionBarRuns.Ring(geometry, cover_mm),
      genome.BottomRungAboveTheFloor,
      genome.Bias);

    // One concentric layer; no top or side steel exists on this shape.
    var empty = new EdgeSteel { RequestedRung = 0, BuiltRung = 0, Bars = ImmutableArray<BarDisplayData>.Empty };

    return new DecodedSection
    {
      Genome = genome with
      {
        BottomRungAboveTheFloor = ring.BuiltRung,
        TopRungAboveTheFloor = 0,
        SideRung = 0,
      },
      Geometry = geometry,
      Reinforcement = ReinforcementState.Empty with
      {
        DefaultDiameter = ring.Diameter_mm ?? ReinforcementState.Empty.DefaultDiameter,
        DefaultSteelGrade = context.SteelGrade,
        Bars = ring.Bars.Select(b => ReinforcementBarState.Create(b.X, b.Y, b.Diameter)).ToImmutableList(),
      },
      Stirrups = stirrups,
      Bottom = ring,
      Top = empty,
      Side = empty,
    };
  }
}
