using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.NumericExtensions;
using ConcreteAnalysis = ZalroNo.Section.DomainObjects.Materials.Concrete;
using GeometryPoint = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Builds two kinds of section output from the same state. Outlines carry only the concrete shape.
/// Compounds also carry bars voided from the concrete. The class also builds topping bands, strand
/// and duct circles, and the placement checks that must pass before a section is built.
/// </summary>
public static class SectionGeometryBuilder
{
    /// <summary>
    /// A stage-0 outline can read app state only, so it carries neither of the main build's material
    /// tiers; a placeholder concrete from the seed grade and the empty design code stands in.
    /// </summary>
    private static readonly Lazy<DomainObjects.Materials.Material> OutlineOnlyConcrete = new(() =>
        AnalysisConcrete(ConcreteState.SeedGrade, DesignCodeState.Empty, false));

    /// <summary>
    /// The geometry-only outline seam: the app-state overload a stage-0 caller (such as a sketch) uses, 
    /// which assembles no reinforcement, mesh, or prestress.
    /// </summary>
    public static CPGeom? BuildRenderOutline(ApplicationState state) =>
        BuildRenderOutline(state.Geometry, AnalysisConcrete(state.Concrete.Grade, state.DesignCode,
            state.Concrete.UseParabolicRectangular));

    /// <summary>
    /// Uses the shared placeholder concrete. It is resolved on first use, and every later stage-0
    /// outline reuses that same instance.
    /// </summary>
    public static CPGeom? BuildRenderOutline(GeometryState geometry) =>
        BuildRenderOutline(geometry, OutlineOnlyConcrete.Value);

    /// <summary>
    /// Voided and custom outlines share one path, and only that path can return null. Every other
    /// geometry kind always yields an outline.
    /// </summary>
    public static CPGeom? BuildRenderOutline(GeometryState geometry, Material material) => geometry.Match<CPGeom>(
        rect => CreateRectangularOutline(rect, material),
        circ => CreateCircularOutline(circ, material),
        tS => CreateTSectionOutline(tS, material),
        iT => CreateInvertedTSectionOutline(iT, material),
        slab => CreateSlabStripOutline(slab, material),
        I => CreateIGirderOutline(I, material),
        voided => CreateVoidedOutline(voided, material),
        custom => CreateVoidedOutline(custom, material));
    
    /// <summary>
    /// The analytical concrete for a grade under the design code: its design strength at the national
    /// annex's gammaC, its ULS stress block, and its secant modulus.
    /// </summary>
    /// <param name="grade">The concrete grade to resolve.</param>
    /// <param name="designCodeState">The active design code and member limits.</param>
    /// <param name="useParabolicRectangular">
    /// Whether the ULS stress block is the parabola-rectangle (true) or the clause 3.1.7(3)
    /// rectangular block (false).
    /// </param>
    private static Material AnalysisConcrete(
        ConcreteGrade grade,
        DesignCodeState designCodeState,
        bool useParabolicRectangular) =>
        AnalysisConcrete(grade, designCodeState, useParabolicRectangular, na => na.GammaConcrete);

    /// <summary>
    /// As above, with the partial factor for concrete supplied by the caller (the accidental case passes its own).
    /// </summary>
    private static Material AnalysisConcrete(
        ConcreteGrade grade,
        DesignCodeState designCodeState,
        bool useParabolicRectangular,
        Func<ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex, double> gammaC)
    {
        // The code is created once so that the version, the annex and the gammaC all come from the
        // same annex. Fcd uses the supplied gammaC, which is the only factor the accidental case
        // replaces.
        var designCode = designCodeState.CreateDesignCode();
        var annex = designCode.NationalAnnex;

        return StandardMaterials.Concrete.Create(
            grade,
            DesignCodes.Eurocode2.Materials.MaterialExprs.Fcd(designCode.Version, grade.Fck_MPa.Megapascals(), annex, gammaC(annex)),
            StressBlockFactorProjection.UlsBlockFor(grade, designCode, useParabolicRectangular),
            designCode.Version.SecantModulus(grade).Value);
    }
    /// <summary>
    /// Both materials take the accidental partial factors. The grade, stress block, secant modulus
    /// and steel ULS model stay those of the persistent case.
    /// </summary>
    public static (Material Concrete, SteelBar Steel) ResolveAccidentalAnalysisMaterials(
        SectionBuildInputs inputs, AccidentalPartialFactors factors)
        => (AnalysisConcrete(inputs.ConcreteGrade, inputs.DesignCode, inputs.UseParabolicRectangular,
                _ => factors.GammaC),
            AnalysisSteel(inputs, factors.GammaS));

    /// <summary>
    /// The design code's parabola-rectangle profile of the resolved concrete.
    /// </summary>
    internal static DomainObjects.StressStrainProfiles.ParabolicRectangularProfile? DesignParabola(ConcreteGrade grade,
        DesignCodeState designCodeState) =>
        (DomainObjects.StressStrainProfiles.ParabolicRectangularProfile?)((ConcreteAnalysis)AnalysisConcrete(grade, designCodeState, true))
            .UltimateStressStrainProfile;

    private static CPGeom CreateRectangularOutline(RectangularGeometryState geom, Material material) =>
        DomainObjects.Geometry.Shapes.RectangularGeometry.Create(UnitsNet.Length.FromMillimeters(geom.Width),
            UnitsNet.Length.FromMillimeters(geom.Height),
            material);

    private static CPGeom CreateCircularOutline(CircularGeometryState geom, Material material)
    {
        CPGeom circle = DomainObjects.Geometry.Shapes.CircularGeometry.Create(UnitsNet.Length.FromMillimeters(geom.Diameter),
            material, 32);

        // Moves the circle by the shift its bounding box reports to reach the origin.
        var (xShift, yShift) = BoundaryBox.Of(circle.ExteriorPoints).ShiftToOrigin;

        return circle.ShiftSection(xShift, yShift);
    }

    private static CPGeom CreateTSectionOutline(TSectionGeometryState geom, Material material) =>
        DomainObjects.Geometry.Shapes.TSectionGeometry.Create(UnitsNet.Length.FromMillimeters(geom.WebWidth),
            UnitsNet.Length.FromMillimeters(geom.WebDepth),
            UnitsNet.Length.FromMillimeters(geom.FlangeWidth),
            UnitsNet.Length.FromMillimeters(geom.FlangeThickness),
            material);

    private static CPGeom CreateInvertedTSectionOutline(InvertedTGeometryState geom, Material material) =>
        CreateInvertedTShape(geom, material);

    /// <summary>
    /// Build an inverted-T section geometry. Two topologies share the type: a section with ledges makes a
    /// single ring over <see cref="InvertedTGeometryState.Ring"/>; otherwise a T-section is rotated
    /// 180 degrees about the centre of its bounding box.
    /// </summary>
    private static CPGeom CreateInvertedTShape(
        InvertedTGeometryState geom,
        Material material)
    {
        // A set left ledge width selects the ledged topology. That topology is a single ring with
        // no holes.
        if (geom.LeftLedgeWidth is not null)
        {
            return DomainObjects.Geometry.Shapes.VoidedOutlineGeometry.Create(
                VoidedOutline.Create(geom.Ring(), Array.Empty<BoundaryRing>()),
                material);
        }

        var tee = DomainObjects.Geometry.Shapes.TSectionGeometry.Create(
            UnitsNet.Length.FromMillimeters(geom.WebWidth),
            UnitsNet.Length.FromMillimeters(geom.WebDepth),
            UnitsNet.Length.FromMillimeters(geom.FlangeWidth),
            UnitsNet.Length.FromMillimeters(geom.FlangeThickness),
            material);

        // The rotation centre is the middle of the T's bounding box: half the total height and
        // half the flange width. For example, a flange 600 wide and 150 thick over a 450 web gives
        // a centre at (300, 300).
        var height = UnitsNet.Length.FromMillimeters((geom.FlangeThickness + geom.WebDepth) / 2.0);
        var width = UnitsNet.Length.FromMillimeters(geom.FlangeWidth / 2.0);
        
        var center = new GeometryPoint(width, height);

        // A 180 degree turn about the box centre maps the box onto itself. The flange moves to the
        // bottom while the outline keeps the same extents.
        return tee.RotateSection(UnitsNet.Angle.FromDegrees(180), center);
    }

    private static CPGeom CreateSlabStripOutline(SlabStripGeometryState geom, Material material) =>
        DomainObjects.Geometry.Shapes.SlabStripGeometry.Create(UnitsNet.Length.FromMillimeters(geom.Height),
            UnitsNet.Length.FromMillimeters(geom.Width),
            material);

    /// <summary>
    /// The shape comes only from the girder type. No state dimension enters it.
    /// </summary>
    private static CPGeom CreateIGirderOutline(IGirderGeometryState geom, Material material) =>
        DomainObjects.Geometry.Shapes.IGirderGeometry.Create(geom.GirderType, material);

    private static CPGeom? CreateVoidedOutline(VoidedOutlineGeometryState geom, Material material)
    {
        // If Resolve or Create throws an ArgumentException, the outline is null rather than an
        // exception reaching the drawing caller.
        try
        {
            return DomainObjects.Geometry.Shapes.VoidedOutlineGeometry.Create(geom.Resolve(), material);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// The displayed compound for the current state: the concrete body (its explicit outlines, or the
    /// section built from the state geometry) with the reinforcement bars - or, for a slab, its
    /// representative bars - voided from the concrete.
    /// </summary>
    public static CompoundGeometry? BuildCompound(ApplicationState state, CancellationToken ct = default) =>
        BuildCompound(SectionBuildInputs.From(state), ct);

    /// <summary>
    /// The displayed compound over pre-built inputs, the analysis-grade concrete resolved from them.
    /// <see cref="BuildCompound(ApplicationState, CancellationToken)"/> delegates here.
    /// </summary>
    public static CompoundGeometry? BuildCompound(SectionBuildInputs inputs, CancellationToken ct = default) =>
        BuildCompound(inputs, GetAnalysisMaterial(inputs), ct);

    public static CompoundGeometry? BuildCompound(
        ApplicationState state,
        Material concrete,
        CancellationToken ct = default) =>
        BuildCompound(SectionBuildInputs.From(state), concrete, ct);

    /// <summary>
    /// The display compound over an explicit resolved concrete — the same entities over the caller’s
    /// material, with the design code's steel. <see cref="BuildCompound(SectionBuildInputs,CancellationToken)"/>
    /// delegates here with the code concrete.
    /// </summary>
    public static CompoundGeometry? BuildCompound(
        SectionBuildInputs inputs,
        Material concrete,
        CancellationToken ct = default) =>
        BuildCompound(inputs, concrete, ResolveAnalysisSteel(inputs),
            inputs.DesignCode.CreateDesignCode().NationalAnnex.GammaConcrete, ct);

    /// <summary>
    /// The display compound over an explicit concrete and steel - the same entities over the caller's
    /// materials, so the accidental case can be depicted under its own partial factors.
    /// </summary>
    public static CompoundGeometry? BuildCompound(
        SectionBuildInputs inputs,
        Material concrete,
        Steel steel,
        double gammaC,
        CancellationToken ct)
    {
        // An explicit concrete body takes precedence over the state geometry, which is read only
        // when Body is null. Circular, I-girder, inverted-T and voided shells are built from their
        // outlines, without steel.
        var shell = inputs.Body switch
        {
            ConcreteBody.Whole whole => Compound(whole, concrete),
            ConcreteBody.Pieces pieces => Compound(pieces, concrete),
            null => inputs.Geometry.Match<CompoundGeometry?>(
                rect => CreateRectangularGeometry(rect, concrete, steel),
                circ => new CompoundGeometry(new[] { CreateCircularOutline(circ, concrete) }),
                tS => CreateTSectionGeometry(tS, concrete, steel),
                iT => CreateInvertedTSectionGeometry(iT, concrete),
                slab => CreateSlabStripGeometry(slab, concrete, steel),
                I => new CompoundGeometry(new[] { CreateIGirderOutline(I, concrete) }),
                voided => CreateVoidedGeometry(voided, concrete),
                custom => CreateVoidedGeometry(custom, concrete))
        };

        // A null shell returns null before any bar is placed. A slab gets representative bars over
        // its overall width, all in one steel. Other members take each bar's material by its
        // index, from anchorage materials built with this gammaC.
        return shell is null ? null : inputs.IsSlab
            ? AddSlabRepresentativeBars(shell, inputs.SlabReinforcement, steel, inputs.Geometry.OverallWidth, ct)
            : AddReinforcementBars(
                shell, inputs.Reinforcement, BarAnchorageMaterials.For(inputs, steel, gammaC), ct);
    }

    /// <summary>
    /// The concrete in the analysis's own currency - the resolved material carrying the design code's
    /// ULS profile.
    /// </summary>
    private static Material GetAnalysisMaterial(SectionBuildInputs inputs) =>
        ResolveAnalysisConcrete(inputs).Concrete;

    /// <summary>
    /// The analysed <c>(fcm, concrete)</c> pair: one resolution both the base resolvers project, so the
    /// strength and the ULS concrete cannot diverge.
    /// </summary>
    public static (UnitsNet.Pressure Fcm, Material Concrete) ResolveAnalysisConcrete(SectionBuildInputs inputs) =>
        (inputs.ConcreteGrade.Fck_MPa.Megapascals(),
            AnalysisConcrete(inputs.ConcreteGrade, inputs.DesignCode, inputs.UseParabolicRectangular));

    /// <summary>
    /// The structural topping over a slab: a concrete band over the slab's plan extent, above its top,
    /// in the topping's own grade, with its mesh when it has one.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildToppingPieces(
        SectionBuildInputs inputs, CompoundGeometry slab, StructuralToppingState topping)
        => ToppingPieces(slab, topping,
            AnalysisConcrete(topping.Grade, inputs.DesignCode, inputs.UseParabolicRectangular),
            ResolveAnalysisSteel(inputs));

    /// <summary>
    /// The topping with the accidental partial factors folded in: the topping's concrete and mesh steel
    /// enter at those factors, the placement — the slab's plan extent, the band above its top, the mesh
    /// at its cover — untouched.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildAccidentalToppingPieces(
        SectionBuildInputs inputs, CompoundGeometry slab, StructuralToppingState topping,
        AccidentalPartialFactors factors)
        => ToppingPieces(
            slab,
            topping,
            AnalysisConcrete(topping.Grade, inputs.DesignCode, inputs.UseParabolicRectangular,
                _ => factors.GammaC),
            AnalysisSteel(inputs, factors.GammaS));

    private static IReadOnlyList<CPGeom> ToppingPieces(
        CompoundGeometry slab, StructuralToppingState topping,
        Material concrete, Material steel)
    {
        // A zero or negative thickness is rejected before any geometry is built. The message tells
        // the user to enter a thickness or remove the topping.
        if (topping.Thickness_mm <= 0)
        {
            throw new SectionConstructionException(
                "The structural topping has no thickness. Enter its thickness, or remove the topping.",
                nameof(SectionGeometryBuilder));
        }

        // The plan extent is taken from concrete pieces only, so bars never widen or raise the
        // band. With no concrete piece the list is empty, and Min throws
        // InvalidOperationException.
        var plan = slab.Geometries.Where(g => g.Material is ConcreteAnalysis).SelectMany(g => g.Points).ToList();

        var left = plan.Min(p => p.X.Meters);
        var right = plan.Max(p => p.X.Meters);
        // The band sits on the highest concrete point. Left and right come from the extreme
        // concrete x values, in metres.
        var top = plan.Max(p => p.Y.Meters);

        return ToppingOver(left, right, top, topping, concrete, steel);
    }

    /// <summary>
    /// The member body's structural topping over its finished multi-outline body — the same rule as the
    /// slab overload, with a band over each outline's plan extent.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildMemberToppingPieces(
        SectionBuildInputs inputs, ConcreteBody slab, StructuralToppingState topping,
        AccidentalPartialFactors? factors = null)
    {
        // With no factors, the topping takes the design code's partial factors. With factors, it
        // takes the accidental ones, the same way the slab overloads do.
        var concrete = factors is null
            ? AnalysisConcrete(topping.Grade, inputs.DesignCode, inputs.UseParabolicRectangular)
            : AnalysisConcrete(topping.Grade, inputs.DesignCode, inputs.UseParabolicRectangular,
                _ => factors.GammaC);
        var steel = factors is null
            ? ResolveAnalysisSteel(inputs)
            : AnalysisSteel(inputs, factors.GammaS);

        // Each outline gets its own band across its own envelope. Outlines at different heights
        // therefore get bands at their own tops.
        return slab.Outlines.SelectMany<VoidedOutline, CPGeom>(outline =>
        {
            var envelope = outline.Polygon.EnvelopeInternal;
            return ToppingOver(envelope.MinX, envelope.MaxX, envelope.MaxY, topping, concrete, steel);
        }).ToArray();
    }

    /// <summary>
    /// The band over a plan span: the structural concrete rectangle, then the topping's representative
    /// mesh — one circle per bar at the state diameter, voided from the concrete. A topping without a
    /// mesh stops at the concrete piece.
    /// </summary>
    private static IReadOnlyList<CPGeom> ToppingOver(
        double left, double right, double top, StructuralToppingState topping,
        Material concrete, Material steel)
    {
        var thicknessMM = topping.Thickness_mm;

        // This rectangle is the topping's concrete band, despite the variable name. For example,
        // left 0 m, right 1.2 m and a thickness of 75 give a band 1200 by 75 mm, moved by (left,
        // top).
        var mesh = DomainObjects.Geometry.Shapes.RectangularGeometry.Create(
                UnitsNet.Length.FromMeters(right - left),
                thicknessMM.Millimeters(),
                concrete)
            .ShiftSection(UnitsNet.Length.FromMeters(left), UnitsNet.Length.FromMeters(top));

        // Without a mesh, no fit check runs, and the result is the concrete band alone.
        if (topping.Mesh is not { } mat)
        {
            return [mesh];
        }

        var widthMm = UnitsNet.Length.FromMeters(right - left).Millimeters;

        // The fit check runs before any bar is built. A non-null message aborts the whole topping.
        var faultMessage = ToppingMeshFit.FaultOf(mat, thicknessMM, widthMm);

        if (faultMessage is not null)
        {
            throw new SectionConstructionException(faultMessage, nameof(SectionGeometryBuilder));
        }

        // The bar centre height is the top plus the thickness, less the centre's depth below the
        // topping top. For example, a top at 0.25 m, a thickness of 75 and a depth of 40 give 250
        // + 35 = 285 mm.
        var centre = UnitsNet.Length.FromMeters(top) + (thicknessMM - mat.CentreBelowTop_mm).Millimeters();
        // A single layer (index 0) is expanded across the band width. Each bar's x is an offset
        // from the left edge, and each circle is a 16-gon sized from its expanded area.
        var matDepiction = SlabRepresentativeBars.ExpandLayer(
            new SlabRenderLayer(0, mat.Diameter_mm, mat.Spacing_mm), widthMm).Select(bar =>
            DomainObjects.Geometry.Shapes.CircularGeometry.Create(
                SectionFactory.CalculateBarDiameter(UnitsNet.Area.FromSquareMillimeters(bar.Area_mm2), 16),
                steel, 16).ShiftSection(UnitsNet.Length.FromMeters(left) + UnitsNet.Length.FromMillimeters(bar.X_mm),
                centre)).ToArray<CPGeom>();

        // The bars are voided from the concrete before being appended, so their area is not
        // counted twice.
        var reinforcedSlab = VoidSubtraction.Apply([mesh], matDepiction);
        return reinforcedSlab.Concat(matDepiction).ToArray();
    }

    /// <summary>
    /// The analysed steel at the design code's partial factor for reinforcement.
    /// </summary>
    public static SteelBar ResolveAnalysisSteel(SectionBuildInputs inputs) =>
        AnalysisSteel(inputs, inputs.DesignCode.CreateDesignCode().GetSteelSafetyFactor());

    /// <summary>
    /// The analysed steel over a supplied gammaS: the grade's ULS model, with the cold-worked
    /// compression source, at that gammaS.
    /// </summary>
    private static SteelBar AnalysisSteel(SectionBuildInputs inputs, double gamma_s)
    {
        var designCode = inputs.DesignCode.CreateDesignCode();
        // A null ULS model can come only from the hardening branch. It becomes a construction
        // error naming the grade.
        var ulsModel = SteelUlsModelFor(inputs.ReinforcementGrade, inputs.IncludeSteelHardening,
                           designCode.NationalAnnex.InclinedBranchStrainLimit)
                       ?? throw new SectionConstructionException(
                           ZalroNo.Section.Core.Projections.InclinedBranchCopy.NoTabulatedBranchEnd(
                               inputs.ReinforcementGrade.Name));

        return StandardMaterials.Reinforcement.Create(ulsModel, inputs.ColdWorkedCompressionSource,
            gamma_s);
    }

    /// <summary>
    /// The grade's ULS steel model: elastic-plastic without hardening, otherwise the inclined hardening
    /// branch up to the national annex's strain limit.
    /// </summary>
    public static StandardMaterials.SteelUlsModel? SteelUlsModelFor(ReinforcementGrade grade, bool includeHardening,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.InclinedBranchStrainLimit inclinedBranchStrainLimit)
    {
        // Without hardening, the model is always elastic-plastic, and the annex strain limit is
        // not used.
        if (!includeHardening)
        {
            return new StandardMaterials.SteelUlsModel.ElasticPlastic(grade);
        }

        return StandardMaterials.SteelUlsModel.InclinedHardening.For(grade, inclinedBranchStrainLimit);
    }

    /// <summary>
    /// The strand circles a prestress layout places, each strand's material bundled by the strand count
    /// of its tendon.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildStrandGeometries(
        PrestressingState prestress, Func<Guid, SteelStrand> strandMaterialFor, double stripWidth_mm)
        => BuildStrandGeometries(prestress, strandMaterialFor, stripWidth_mm, 1.0);

    /// <summary>
    /// The strand circles at a share of their area: each circle's area is the placed area times
    /// <paramref name="areaShare"/>, and a share at or below zero draws nothing.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildStrandGeometries(
        PrestressingState prestress, Func<Guid, SteelStrand> strandMaterialFor, double stripWidth_mm,
        double areaShare)
    {
        // A share at or below zero returns an empty list before any placement is resolved.
        if (areaShare <= 0)
        {
            return Array.Empty<CPGeom>();
        }

        // For discrete strands, Single throws when a tendon id is missing or repeated. Smeared
        // slab strands count as 1, so they are never bundled.
        Func<Guid, int> strandsIn = prestress.Layout.Match<Func<Guid, int>>(
            discrete => tendonId =>
                discrete.Strands.Single(s => s.Id == tendonId).StrandCount,
            smeared => _ => 1); // a slab has no tendon cluster

        return prestress.Layout.ResolvePlacements(stripWidth_mm)
            .Select(p =>
            {
                // The circle is sized from the placement's area times the share. For example, 150
                // mm² at a share of 0.5 gives a circle for 75 mm².
                var diameter = SectionFactory.CalculateBarDiameter(UnitsNet.Area.FromSquareMillimeters(p.Area_mm2 * areaShare), 32);
                var plain = strandMaterialFor(p.StrandId);
                // The with expression gives each placement its own material. The plain strand
                // material is left unchanged for the other placements.
                var material = plain with { Makeup = plain.Makeup.BundledWhen(strandsIn(p.StrandId)) };

                return DomainObjects.Geometry.Shapes.CircularGeometry.Create(diameter, material, 32)
                    .ShiftSection(UnitsNet.Length.FromMillimeters(p.X), UnitsNet.Length.FromMillimeters(p.Y));
            })
            .ToList();
    }

    /// <summary>
    /// The tendon-duct circles a prestress layout places — the same placement as its strands.
    /// </summary>
    public static IReadOnlyList<CPGeom> BuildDuctGeometries(
        PrestressingState prestress, UnitsNet.Length ductDiameter, Material ductMaterial, double stripWidth_mm)
    {
        // The void diameter is worked out for a 32-gon. The circles use that same segment count.
        var polygonDiameter = SectionFactory.CalculateDuctVoidDiameter(ductDiameter, 32);

        return prestress.Layout.ResolvePositions(stripWidth_mm)
            .Select(p => DomainObjects.Geometry.Shapes.CircularGeometry.Create(polygonDiameter, ductMaterial, 32)
                .ShiftSection(UnitsNet.Length.FromMillimeters(p.x), UnitsNet.Length.FromMillimeters(p.y)))
            .ToList();
    }

    private static CompoundGeometry? AddReinforcementBars(
        CompoundGeometry geometry,
        ReinforcementState reinforcement,
        Func<int, Material> steelFor,
        CancellationToken ct = default)
    {
        var bars = reinforcement.Bars;

        var barGeoms = new List<CPGeom>();

        // The index is the position in Bars, skipped bars included, so steelFor stays aligned with
        // the reinforcement list.
        foreach (var (bar, index) in bars.Select((bar, index) => (bar, index)))
        {
            ct.ThrowIfCancellationRequested();

            // A bar with zero or negative diameter is neither drawn nor voided from the concrete.
            if (bar.Diameter <= 0)
            {
                continue;
            }

            // The catalogue area of the nominal diameter sets the polygon diameter. The 16-gon is
            // sized from that area, not from the nominal diameter directly.
            var barArea = ReinforcementBarCatalog.BarAreaMm2(bar.Diameter);

            var diameter = SectionFactory.CalculateBarDiameter(UnitsNet.Area.FromSquareMillimeters(barArea), 16);

            var barGeom = DomainObjects.Geometry.Shapes.CircularGeometry.Create(diameter, steelFor(index), 16)
                .ShiftSection(UnitsNet.Length.FromMillimeters(bar.X), UnitsNet.Length.FromMillimeters(bar.Y));

            // The bar's Id travels with its geometry, so a drawn bar can be traced back to its
            // state entry.
            barGeoms.Add(new BarGeom(barGeom.Polygon, barGeom.Material, bar.Id));
        }

        // With no bars, the concrete passes through and is simply rewrapped. Cancellation is
        // passed on to the subtraction.
        var concreteWithBars = VoidSubtraction.Apply(geometry.Geometries, barGeoms, ct);

        return new CompoundGeometry(concreteWithBars.Concat(barGeoms).ToArray());
    }

    /// <summary>
    /// The slab band's representative bars — one circle per expanded bar, each at the area
    /// <see cref="SlabRepresentativeBars.ExpandLayer"/> assigns it, voided from the concrete.
    /// </summary>
    private static CompoundGeometry? AddSlabRepresentativeBars(
        CompoundGeometry geometry,
        SlabReinforcementState slab,
        Material steel,
        double stripWidth_mm,
        CancellationToken ct = default)
    {
        var representativeWays = SlabReinforcementLayerProjection.RepresentativeBars(slab, stripWidth_mm);

        var barGeoms = new List<CPGeom>(representativeWays.Count);

        foreach (var way in representativeWays)
        {
            ct.ThrowIfCancellationRequested();

            var diameter = SectionFactory.CalculateBarDiameter(UnitsNet.Area.FromSquareMillimeters(way.Area_mm2), 16);

            barGeoms.Add(DomainObjects.Geometry.Shapes.CircularGeometry.Create(diameter, steel, 16)
                .ShiftSection(UnitsNet.Length.FromMillimeters(way.X_mm), UnitsNet.Length.FromMillimeters(way.Y_mm)));
        }

        var concreteWithBars = VoidSubtraction.Apply(geometry.Geometries, barGeoms, ct);

        return new CompoundGeometry(concreteWithBars.Concat(barGeoms).ToArray());
    }

    private static CompoundGeometry? CreateRectangularGeometry(RectangularGeometryState geom,
        Material concrete,
        Material steel)
    {
        // Non-positive dimensions give no compound rather than an error.
        if (geom.Width <= 0 || geom.Height <= 0)
        {
            return null;
        }

        var config = new RectangularSectionConfig { Height = geom.Height.Millimeters(), Width = geom.Width.Millimeters() };

        return SectionFactory.CreateRectangularSection(concrete,
            steel,
            config,
            null,
            null);
    }

    private static CompoundGeometry? CreateTSectionGeometry(TSectionGeometryState geom,
        Material concrete,
        Material steel)
    {
        if (geom.FlangeWidth <= 0 || geom.FlangeThickness <= 0 || geom.WebWidth <= 0 || geom.WebDepth <= 0)
        {
            return null;
        }

        // The section's total height is the flange plus the web.
        var totalHeight = geom.FlangeThickness + geom.WebDepth;

        var config = new TSectionConfig(totalHeight.Millimeters(),
            geom.WebWidth.Millimeters(),
            geom.FlangeWidth.Millimeters(),
            geom.FlangeThickness.Millimeters());

        return SectionFactory.CreateTSection(concrete, steel, config, null, null);
    }

    private static CompoundGeometry? CreateInvertedTSectionGeometry(InvertedTGeometryState geom,
        Material concrete)
    {
        // The dimensions are checked before the shape is built, because the shape itself has no
        // guard. Bars are added later by the caller.
        if (geom.FlangeWidth <= 0 || geom.FlangeThickness <= 0 || geom.WebWidth <= 0 ||
            geom.WebDepth <= 0)
        {
            return null;
        }

        var shape = CreateInvertedTShape(geom, concrete);
        return new CompoundGeometry(new[]
        {
            shape
        });
    }

    private static CompoundGeometry? CreateSlabStripGeometry(SlabStripGeometryState geom,
        Material concrete,
        Material steel)
    {
        if (geom.Width <= 0 || geom.Height <= 0)
        {
            return null;
        }

        var config = new RectangularSectionConfig { Height = geom.Height.Millimeters(), Width = geom.Width.Millimeters() };

        return SectionFactory.CreateRectangularSection(concrete,
            steel,
            config,
            null,
            null);
    }

    /// <summary>
    /// Each outline becomes one voided geometry in the same concrete, kept in outline order.
    /// </summary>
    private static CompoundGeometry Compound(ConcreteBody body, Material concrete)
    {
        var materialized = new List<CPGeom>();

        materialized.AddRange(body.Outlines.Select(outline =>
            DomainObjects.Geometry.Shapes.VoidedOutlineGeometry.Create(outline, concrete)));

        return new CompoundGeometry(materialized);
    }

    /// <summary>
    /// Unlike the render outline, an ArgumentException from Resolve or Create is not caught here,
    /// so it reaches the caller.
    /// </summary>
    private static CompoundGeometry? CreateVoidedGeometry(VoidedOutlineGeometryState geom, Material concrete)
    {
        return new CompoundGeometry(new[]
        {
            DomainObjects.Geometry.Shapes.VoidedOutlineGeometry.Create(geom.Resolve(), concrete)
        });
    }

    /// <summary>
    /// Stage the placement validation: a slab layer whose count exceeds its ceiling at this plan span,
    /// a pre-tensioned strand or strand layer without a diameter, and the reinforcement buildability pass.
    /// </summary>
    /// <exception cref="SectionConstructionException">
    /// A slab layer's count exceeds its ceiling at this plan span, a pre-tensioned strand has no diameter,
    /// or the reinforcement is not buildable.
    /// </exception>
    public static void ValidatePlacementOrThrow(ApplicationState state,
        CoordinateConvention convention = CoordinateConvention.YZ) =>
        ValidatePlacementOrThrow(SectionBuildInputs.From(state), convention);

    public static void ValidatePlacementOrThrow(SectionBuildInputs inputs,
        CoordinateConvention convention = CoordinateConvention.YZ)
    {
        // The checks run in a fixed order: slab bar count, slab strand count, strand diameter,
        // then buildability. The first failure throws, and the later checks do not run.
        if (FirstLayerOverBarCountCeiling(inputs) is ({ } layer, var exceedsTo))
        {
            var label = PlacementPieceLabels.For(inputs, convention)
                .Of(layer.Id, ElementKind.Rebar).Text;
            throw new SectionConstructionException(
                ReinforcementValidationStrings.SlabLayerBarCountAboveCeiling(label, exceedsTo));
        }

        if (FirstStrandLayerOverCountCeiling(inputs) is ({ } strandLayer, var strandExceedsTo))
        {
            var label = PlacementPieceLabels.For(inputs, convention)
                .Of(strandLayer.Id, ElementKind.Strand).Text;
            throw new SectionConstructionException(
                ReinforcementValidationStrings.SlabPrestressLayerStrandCountAboveCeiling(label, strandExceedsTo));
        }

        // A strand or strand layer left at a zero diameter would silently build without its tendon,
        // so it is rejected here, the same contract as the rebar validity pass.
        if (inputs.Prestressing.System is TendonSystem.PreTensioned)
        {
            switch (inputs.Prestressing.Layout)
            {
                // Discrete strands with no strands pass even at a zero diameter. Post-tensioned
                // systems skip the diameter checks altogether.
                case DiscreteStrands { StrandCount: > 0 } discrete when discrete.IndividualStrandDiameter_mm <= 0:
                    throw new SectionConstructionException("The strands have no diameter");

                case SmearedSlabStrands area:
                    // Only the first layer with a zero diameter is named.
                    if (area.Layers.FirstOrDefault(l => l.Diameter_mm <= 0) is { } zeroedLayer)
                    {
                        var label = PlacementPieceLabels.For(inputs, convention)
                            .Of(zeroedLayer.Id, ElementKind.Strand).Text;
                        throw new SectionConstructionException(
                            ReinforcementValidationStrings.StrandLayerHasNoDiameter(label));
                    }

                    break;
            }
        }

        // Buildability gathers every invalid piece, and all of them are reported in one summarized
        // message.
        var invalid = ReinforcementValidityProvider.ComputeBuildability(inputs.MemberType, inputs.Reinforcement,
            inputs.Prestressing, inputs.SlabReinforcement, inputs.Geometry);

        if (invalid.Count > 0)
        {
            throw new SectionConstructionException(ReinforcementValidationStrings.Summarize(invalid,
                PlacementPieceLabels.For(inputs, convention)));
        }
    }

    // One predicate per element family, each naming which layer first exceeds its ceiling
    // over the slab's plan span.

    private static (SlabReinforcementLayer? Layer, int? ExceedsTo)? FirstLayerOverBarCountCeiling(SectionBuildInputs inputs)
    {
        // Only slabs have a bar count ceiling.
        if (!inputs.IsSlab)
        {
            return null;
        }

        var width_mm = inputs.Geometry.OverallWidth;

        if (inputs.SlabReinforcement.Layers.FirstOrDefault(l =>
                SlabRepresentativeBars.ExceedsCeiling(l.Spacing_mm, width_mm)) is { } offending)
        {
            // The count the layer would reach over the overall width is reported in the message.
            return (offending, SlabRepresentativeBars.CountFor(offending.Spacing_mm, width_mm));
        }

        return null;
    }

    private static (SlabPrestressLayer? Layer, int? ExceedsTo)? FirstStrandLayerOverCountCeiling(
        SectionBuildInputs inputs)
    {
        // Only smeared strands in a slab have a strand count ceiling. Discrete layouts always
        // pass.
        if (!inputs.IsSlab || inputs.Prestressing.Layout is not SmearedSlabStrands area)
        {
            return null;
        }

        var width_mm = inputs.Geometry.OverallWidth;

        if (area.Layers.FirstOrDefault(l =>
                SlabRepresentativeBars.ExceedsCeiling(l.Spacing_mm, width_mm)) is { } offending)
        {
            return (offending, SlabRepresentativeBars.CountFor(offending.Spacing_mm, width_mm));
        }

        return null;
    }
}
