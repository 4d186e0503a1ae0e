using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// The frame a crack width is read in (EC2 7.3.4): the cracked neutral axis, the tension face, the
/// effective tension band h_c,ef at that face and the steel that controls cracking inside it.
/// </summary>
public sealed record CrackWidthNaFrame(
    ConcreteSection Section,
    Angle Theta,
    TensionFace Face,
    double H_mm,
    double X_mm,
    double D_mm,
    bool IsTieState,
    bool TensionFaceOpens,
    CrackWidthNaFrame.TensionSteelPlace TensionSteel,
    CrackWidthNaFrame.ControllingSteel Steel,
    EffectiveTensionDepth BandDepth,
    EffectiveTensionArea EffectiveTensionArea,
    CrackControlSteelScope Scope,
    CrackWidthNaFrame.StrandCrackControl StrandControl)
{
    /// <summary>How far pre-tensioned strands are developed where the crack is read.</summary>
    public abstract record StrandCrackControl
    {
        private StrandCrackControl() { }

        public sealed record Developed : StrandCrackControl;

        /// <summary>Within the transmission length: each strand carries only its transferred stress.</summary>
        public sealed record WithinTransmission(Func<StrandGeometry, Pressure> TransferredStressOf) : StrandCrackControl;
    }

    /// <summary>Where the section's steel lies relative to the tension face.</summary>
    public abstract record TensionSteelPlace
    {
        private TensionSteelPlace() { }

        /// <summary>Steel lies within h/2 of the tension face.</summary>
        public sealed record OnTheFace : TensionSteelPlace;

        /// <summary>Steel in tension lies only beyond mid-depth from the tension face.</summary>
        public sealed record OnlyBeyondMidDepth : TensionSteelPlace;

        /// <summary>No steel within h/2 of the face and none in tension.</summary>
        public sealed record Bare : TensionSteelPlace;
    }

    /// <summary>The steel that controls cracking in the effective tension band.</summary>
    public abstract record ControllingSteel
    {
        private ControllingSteel() { }

        /// <summary>Bars control; bonded tendons in the band are credited beside them.</summary>
        public sealed record BarControlled(BandBars? Bars, BondedTendonBand? Tendons = null) : ControllingSteel;

        /// <summary>Bonded tendons alone lie in the band and no bar is in tension.</summary>
        public sealed record TendonControlled(BondedTendonBand Tendons) : ControllingSteel;

        /// <summary>Bonded tendons alone lie in the band while the tension bars lie deeper.</summary>
        public sealed record TendonsAloneInBand(BondedTendonBand Tendons) : ControllingSteel;

        /// <summary>No steel is in tension.</summary>
        public sealed record NoSteel : ControllingSteel;
    }

    /// <summary>Where a piece of steel sat as cast: up from the formwork bottom and down from the free surface.</summary>
    public readonly record struct CastLevel(double AboveFormworkBottom_mm, double BelowFreeSurface_mm);

    /// <summary>The bars of a band: equivalent diameter, area, cover, largest centre spacing and the highest as cast.</summary>
    public sealed record BandBars(double PhiEq_mm, Area AsEff, double Cover_mm, double? Spacing_mm, CastLevel HighestAsCast)
    {
        /// <summary>The bars' centroids and areas.</summary>
        public IReadOnlyList<CPGeom> Geometries { get; init; } = [];
    }

    /// <summary>The bonded tendons of a band: area, equivalent diameter, their depths from the face and the highest as cast.</summary>
    public sealed record BondedTendonBand(Area ApEff, StepExpr PhiP, IReadOnlyList<double> Depths_mm, double? Spacing_mm, CastLevel HighestAsCast)
    {
        /// <summary>The strands of the band.</summary>
        public IReadOnlyList<StrandGeometry> Strands { get; init; } = [];

        /// <summary>The band's area-weighted strand stress in the crack, where the cracked state gives one.</summary>
        public Pressure? SigmaPCracked { get; init; }

        /// <summary>The tendons' cover: the least depth less half the nominal strand diameter.</summary>
        public double Cover_mm(StrandBond strands) => Depths_mm.Min() - strands.NominalDiameter_mm / 2;
    }

    /// <summary>One face's band in the tie state (x = 0).</summary>
    public sealed record TieBand(double H_mm, Area AcEff, BandBars? Bars, BondedTendonBand? Tendons, CrackControlSteelScope Scope);

    public bool TopIsTensionFace => Face.IsTopLocalFibre;

    /// <summary>Whether any steel lies within h/2 of the tension face.</summary>
    public bool TensionFaceCarriesSteel => TensionSteel is TensionSteelPlace.OnTheFace;

    /// <summary>The controlling bars, where bars control.</summary>
    public BandBars? Bars => Steel is ControllingSteel.BarControlled barControlled ? barControlled.Bars : null;

    /// <summary>The steel depth the strain is read at for the most strained bar.</summary>
    public StressedSteelDepth MostStrainedBar { get; init; } = new StressedSteelDepth.WholeSectionInTension();

    /// <summary>The depth below the compression fibre of the steel at <paramref name="location"/>.</summary>
    public StressedSteelDepth StressedSteelAt(Point location) => IsTieState
        ? new StressedSteelDepth.WholeSectionInTension()
        : new StressedSteelDepth.BelowCompressionFibre(Length.FromMillimeters(H_mm) - Face.DepthOf(location, Theta));

    /// <summary>Whether steel at <paramref name="centroid"/> lies within half the depth <paramref name="span"/> of the face.</summary>
    public static bool IsTensionFaceSteel(Point centroid, Angle theta, TensionFace face, Length span) =>
        new TensionBand(theta, face, span * TensionBand.MidDepthShare).Holds(centroid);

    /// <summary>The frame of a cracked solve of the section.</summary>
    public static CrackWidthNaFrame Evaluate(ConcreteSection section, SelfConsistentCrackedResult solved, Force N, Torque Mx,
        Torque My, CrackSpacingCoefficients crackSpacing, StrandCrackControl strandControl) =>
        Build(section, solved.Theta, solved.NeutralAxisDepth, solved.IsTieState, solved.Field.LumpedReinforcementStresses,
            solved.Field.StrandStresses, crackSpacing, strandControl);

    /// <summary>The frame of a staged (composite) cracked state.</summary>
    public static CrackWidthNaFrame Evaluate(ConcreteSection section, StagedCrackedState state,
        CrackSpacingCoefficients crackSpacing, StrandCrackControl strandControl) =>
        Build(section, state.Theta, state.NeutralAxisDepth, state.IsTieState, state.Bars, state.Strands, crackSpacing, strandControl);

    /// <summary>
    /// A horizontal bending frame from given depths, for a section whose stresses are read elsewhere; null where the
    /// tension band holds no bar.
    /// </summary>
    public static CrackWidthNaFrame? HorizontalBending(ConcreteSection section, TensionFace face, Length h, Length d, Length x,
        EffectiveTensionDepthRule depthRule)
    {
        var bars = section.LumpedReinforcementGeometries.Select(bar => bar.Geom)
            .Where(bar => face.DepthOf(bar.Centroid, Angle.Zero) > h - x).ToList();
        if (bars.Count == 0) return null;
        var depth = depthRule.Bending(h, d, x, EffectiveTensionDepthRule.EquivalentDiameterOfAreas(bars.Select(bar => bar.Area)),
            new EffectiveDepthSteel.Bars(bars.Select(bar => RebarGeometry.DiameterOf(bar.Area)).ToArray()));
        var band = new TensionBand(Angle.Zero, face, depth.Value);
        var inBand = bars.Where(bar => band.Holds(bar.Centroid)).ToList();
        var scope = inBand.Count > 0 ? (CrackControlSteelScope)new CrackControlSteelScope.EffectiveTensionBand() : new CrackControlSteelScope.TensionZone();
        var held = inBand.Count > 0 ? inBand : bars;
        var bandBars = BarsOf(section, held, Angle.Zero, face);
        var area = TensileZoneGeometry.AreaOf(TensileZoneGeometry.EffectiveTensionBand(section, Angle.Zero, face, depth.Value));
        var place = held.Any(bar => IsTensionFaceSteel(bar.Centroid, Angle.Zero, face, h))
            ? (TensionSteelPlace)new TensionSteelPlace.OnTheFace() : new TensionSteelPlace.OnlyBeyondMidDepth();
        return new CrackWidthNaFrame(section, Angle.Zero, face, h.Millimeters, x.Millimeters, d.Millimeters, false, true, place,
            new ControllingSteel.BarControlled(bandBars), depth, EffectiveTensionArea.Clipped(area, depth), scope,
            new StrandCrackControl.Developed())
        {
            MostStrainedBar = new StressedSteelDepth.BelowCompressionFibre(h - held.Min(bar => face.DepthOf(bar.Centroid, Angle.Zero))),
        };
    }

    /// <summary>
    /// One face's band in the tie state: the face's through-tension band (its depth measured to the face steel), the
    /// concrete it holds and its bars and bonded tendons, mid-depth steel shared between the faces.
    /// </summary>
    public static TieBand TieStateBand(ConcreteSection section, TensionFace face, EffectiveTensionDepthRule depthRule)
    {
        var (band, depth) = TieFaceBand(section, Angle.Zero, face, depthRule);
        var share = TieFaceShare(section, Angle.Zero, face, depthRule);
        var h = SpanOf(section, Angle.Zero);
        var bars = section.LumpedReinforcementGeometries.Select(bar => bar.Geom).Where(bar => band.Holds(bar.Centroid)).ToList();
        var strands = section.BondedStrandGeometries.Where(strand => band.Holds(strand.Centroid)).ToList();
        BandBars? bandBars = bars.Count == 0 ? null
            : BarsOf(section, bars, Angle.Zero, face) with
            {
                AsEff = Area.FromSquareMillimeters(bars.Sum(bar => bar.Area.SquareMillimeters * share(bar.Centroid))),
            };
        var scope = bars.Any(bar => share(bar.Centroid) < 1d)
            ? (CrackControlSteelScope)new CrackControlSteelScope.TieBandSharingMidDepthSteel()
            : new CrackControlSteelScope.EffectiveTensionBand();
        return new TieBand(h.Millimeters,
            TensileZoneGeometry.AreaOf(TensileZoneGeometry.EffectiveTensionBand(section, Angle.Zero, face, depth.Value)),
            bandBars, TendonsOf(section, strands, Angle.Zero, face), scope);
    }

    /// <summary>
    /// The tie band at one face: the band that holds the face's steel and its effective tension depth; where the face
    /// holds no bar, its bonded tendons set the depth, and with neither the band is half the depth.
    /// </summary>
    public static (TensionBand CoverFringe, EffectiveTensionDepth Depth) TieFaceBand(ConcreteSection section, Angle theta,
        TensionFace face, EffectiveTensionDepthRule depthRule)
    {
        var bars = section.LumpedReinforcementGeometries
            .Select(bar => new TensileZoneGeometry.FaceSteel(bar.Centroid, bar.Geom.Area, RebarGeometry.DiameterOf(bar.Geom.Area)));
        if (TensileZoneGeometry.ThroughTensionDepthAt(section, theta, face.IsTopLocalFibre, bars, depthRule, TensileZoneGeometry.HeldBars) is { } byBars)
            return byBars;
        var tendons = section.BondedStrandGeometries
            .Select(strand => new TensileZoneGeometry.FaceSteel(strand.Centroid, strand.Area, EffectiveTensionDepthRule.TendonDiameterOf(strand)));
        if (TensileZoneGeometry.ThroughTensionDepthAt(section, theta, face.IsTopLocalFibre, tendons, depthRule, TensileZoneGeometry.HeldTendons) is { } byTendons)
            return byTendons;
        var h = SpanOf(section, theta);
        return (new TensionBand(theta, FaceAt(section, theta, face.IsTopLocalFibre), h * TensionBand.MidDepthShare), new EffectiveTensionDepth.HalfDepth(h));
    }

    /// <summary>
    /// The share of steel at a point that counts toward the face's tie band: steel within half the depth of both faces
    /// is shared between them, steel on the face's side counts whole, steel on the other side not at all.
    /// </summary>
    public static Func<Point, double> TieFaceShare(ConcreteSection section, Angle theta, TensionFace face, EffectiveTensionDepthRule depthRule)
    {
        var h = SpanOf(section, theta);
        var top = new TensionBand(theta, FaceAt(section, theta, true), h * TensionBand.MidDepthShare);
        var bottom = new TensionBand(theta, FaceAt(section, theta, false), h * TensionBand.MidDepthShare);
        return point =>
        {
            bool inTop = top.Holds(point), inBottom = bottom.Holds(point);
            if (inTop && inBottom) return TensionBand.MidDepthShare;
            return (face.IsTopLocalFibre ? inTop : inBottom) ? 1d : 0d;
        };
    }

    private static CrackWidthNaFrame Build(ConcreteSection section, Angle theta, Length neutralAxisDepth, bool isTieState,
        ReinforcementStresses barStresses, ReinforcementStresses strandStresses, CrackSpacingCoefficients crackSpacing,
        StrandCrackControl strandControl)
    {
        var h = SpanOf(section, theta);
        var depthRule = EffectiveTensionDepthRule.For(crackSpacing.NationalAnnex);
        var bonded = section.BondedStrandGeometries;
        var tensileBars = barStresses.GetAll().Where(s => s.Stress > Pressure.Zero).ToList();
        var tensileStrands = strandStresses.GetAll()
            .Where(s => bonded.Any(strand => SameLocation(strand.Centroid, s.Location))).ToList();

        if (isTieState)
        {
            // The whole section is in tension: the face with the larger crack spacing governs, on its tie band.
            var tieFace = UniformTensionFace.WithTheLargerCrackSpacing(section, crackSpacing);
            var (tieBand, tieDepth) = TieFaceBand(section, Angle.Zero, tieFace, depthRule);
            var tie = TieStateBand(section, tieFace, depthRule);
            ControllingSteel tieSteel = tie.Bars is not null ? new ControllingSteel.BarControlled(tie.Bars, tie.Tendons)
                : tie.Tendons is { } tieTendons ? new ControllingSteel.TendonControlled(tieTendons)
                : new ControllingSteel.NoSteel();
            return new CrackWidthNaFrame(section, Angle.Zero, tieFace, h.Millimeters, 0d, h.Millimeters, true, true,
                PlaceOf(section, Angle.Zero, tieFace, h, tensileBars.Count + tensileStrands.Count > 0), tieSteel, tieDepth,
                EffectiveTensionArea.Clipped(tie.AcEff, tieDepth), tie.Scope, strandControl);
        }

        var face = TensionFaceOf(section, theta, h, neutralAxisDepth, tensileBars, strandStresses.GetAll());
        var x = neutralAxisDepth;
        bool opens = x < h;
        var bars = section.LumpedReinforcementGeometries.Select(bar => bar.Geom)
            .Where(bar => tensileBars.Any(s => SameLocation(s.Location, bar.Centroid))).ToList();
        // d: the area-weighted depth of the tension bars below the compression fibre.
        var d = bars.Count > 0
            ? h - Length.FromMillimeters(bars.Sum(bar => face.DepthOf(bar.Centroid, theta).Millimeters * bar.Area.SquareMillimeters)
                                         / bars.Sum(bar => bar.Area.SquareMillimeters))
            : h;
        var depth = depthRule.Bending(h, d, x, EffectiveTensionDepthRule.EquivalentDiameterOfAreas(bars.Select(bar => bar.Area)),
            new EffectiveDepthSteel.Bars(bars.Select(bar => RebarGeometry.DiameterOf(bar.Area)).ToArray()));
        var band = new TensionBand(theta, face, depth.Value);
        var barsInBand = bars.Where(bar => band.Holds(bar.Centroid)).ToList();
        var strandsInBand = bonded.Where(strand => band.Holds(strand.Centroid)
            && tensileStrands.Any(s => SameLocation(s.Location, strand.Centroid))).ToList();
        var tendons = TendonsOf(section, strandsInBand, theta, face) is { } held
            ? held with { SigmaPCracked = Pressure.FromMegapascals(strandsInBand.Sum(strand =>
                tensileStrands.First(s => SameLocation(s.Location, strand.Centroid)).Stress.Megapascals * strand.Area.SquareMillimeters)
                / strandsInBand.Sum(strand => strand.Area.SquareMillimeters)) }
            : null;

        CrackControlSteelScope scope = new CrackControlSteelScope.EffectiveTensionBand();
        ControllingSteel steel;
        if (barsInBand.Count > 0)
            steel = new ControllingSteel.BarControlled(BarsOf(section, barsInBand, theta, face), tendons);
        else if (tendons is not null)
            steel = bars.Count > 0 ? new ControllingSteel.TendonsAloneInBand(tendons) : new ControllingSteel.TendonControlled(tendons);
        else if (bars.Count > 0)
        {
            // No bar lies in the band: the tension-zone bars stand in, scoped to the tension zone.
            steel = new ControllingSteel.BarControlled(BarsOf(section, bars, theta, face));
            scope = new CrackControlSteelScope.TensionZone();
        }
        else
            steel = new ControllingSteel.NoSteel();

        var area = TensileZoneGeometry.AreaOf(TensileZoneGeometry.EffectiveTensionBand(section, theta, face, depth.Value));
        var mostStrained = tensileBars.Count > 0
            ? new StressedSteelDepth.BelowCompressionFibre(h - face.DepthOf(tensileBars.MaxBy(s => s.Stress)!.Location, theta))
            : (StressedSteelDepth)new StressedSteelDepth.BelowCompressionFibre(d);
        return new CrackWidthNaFrame(section, theta, face, h.Millimeters, x.Millimeters, d.Millimeters, false, opens,
            PlaceOf(section, theta, face, h, tensileBars.Count + tensileStrands.Count > 0), steel, depth,
            EffectiveTensionArea.Clipped(area, depth), scope, strandControl)
        {
            MostStrainedBar = mostStrained,
        };
    }

    // The tension face: where steel stresses vary across the depth, the side the stress rises toward; otherwise the
    // side of mid-depth the tension steel lies on.
    private static TensionFace TensionFaceOf(ConcreteSection section, Angle theta, Length h, Length x,
        IReadOnlyList<ReinforcementStress> tensileBars, IReadOnlyList<ReinforcementStress> strands)
    {
        var steel = tensileBars.Concat(strands).ToList();
        var top = FaceAt(section, theta, true);
        var bottom = FaceAt(section, theta, false);
        if (steel.Count == 0) return bottom;
        var most = steel.MaxBy(s => s.Stress)!;
        var least = steel.MinBy(s => s.Stress)!;
        var yMost = most.Location.ToLocal(theta).Y;
        var yLeast = least.Location.ToLocal(theta).Y;
        if (Math.Abs((yMost - yLeast).Millimeters) > 1e-6 && most.Stress > least.Stress)
            return yMost > yLeast ? top : bottom;
        return yMost > bottom.LocalY + h * TensionBand.MidDepthShare ? top : bottom;
    }

    private static TensionSteelPlace PlaceOf(ConcreteSection section, Angle theta, TensionFace face, Length h, bool anyInTension) =>
        section.LumpedReinforcementGeometries.Select(bar => bar.Centroid)
            .Concat(section.BondedStrandGeometries.Select(strand => strand.Centroid))
            .Any(centroid => IsTensionFaceSteel(centroid, theta, face, h))
            ? new TensionSteelPlace.OnTheFace()
            : anyInTension ? new TensionSteelPlace.OnlyBeyondMidDepth() : new TensionSteelPlace.Bare();

    private static BandBars BarsOf(ConcreteSection section, IReadOnlyList<CPGeom> bars, Angle theta, TensionFace face)
    {
        var rebars = section.LumpedReinforcementGeometries.Where(bar => bars.Contains(bar.Geom)).ToList();
        return new BandBars(
            Checks.Engine.CrackControlBarLayout.EquivalentDiameterOver(bars),
            Area.FromSquareMillimeters(bars.Sum(bar => bar.Area.SquareMillimeters)),
            CrackSpacingCover.Of(rebars, face, theta),
            BarSpacingEvaluator.MaxCentreSpacing(bars.Select(bar => bar.Centroid.ToLocal(theta).X.Millimeters)),
            HighestAsCast(section, bars.Select(bar => bar.Centroid)))
        {
            Geometries = bars,
        };
    }

    private static BondedTendonBand? TendonsOf(ConcreteSection section, IReadOnlyList<StrandGeometry> strands, Angle theta, TensionFace face)
    {
        if (strands.Count == 0) return null;
        return new BondedTendonBand(
            Area.FromSquareMillimeters(strands.Sum(strand => strand.Area.SquareMillimeters)),
            strands.Select(EffectiveTensionDepthRule.TendonDiameterStep).MaxBy(phi => phi.Evaluate())!,
            strands.Select(strand => face.DepthOf(strand.Centroid, theta).Millimeters).ToList(),
            BarSpacingEvaluator.MaxCentreSpacing(strands.Select(strand => strand.Centroid.ToLocal(theta).X.Millimeters)),
            HighestAsCast(section, strands.Select(strand => strand.Centroid)))
        {
            Strands = strands,
        };
    }

    // Bars are taken as cast the way the section is drawn: the formwork bottom at the lowest fibre, the free surface at the top.
    private static CastLevel HighestAsCast(ConcreteSection section, IEnumerable<Point> centroids)
    {
        var top = section.Points.Max(p => p.Y.Millimeters);
        var bottom = section.Points.Min(p => p.Y.Millimeters);
        var highest = centroids.Max(c => c.Y.Millimeters);
        return new CastLevel(highest - bottom, top - highest);
    }

    private static Length SpanOf(ConcreteSection section, Angle theta) =>
        ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta).maxDepth;

    private static TensionFace FaceAt(ConcreteSection section, Angle theta, bool top)
    {
        var (extreme, span) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        return new TensionFace(top ? extreme.Y : extreme.Y - span, top);
    }

    private static bool SameLocation(Point a, Point b) =>
        Math.Abs((a.X - b.X).Millimeters) <= 0.05 && Math.Abs((a.Y - b.Y).Millimeters) <= 0.05;
}
