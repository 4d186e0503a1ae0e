using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;
using Serilog;
using UnitsNet;
using static ZalroNo.Section.DesignCodes.Checks.DesignCheckType;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine {
    /// <summary>
    /// Builds the steel a flexural check carries: the bars alone, or the bars together with the pretensioned
    /// tendons' equivalent area and the depth of their combined centroid.
    /// </summary>
    /// <param name="section">The member's solver section.</param>
    /// <param name="project">The project under design.</param>
    /// <param name="bars">The capacity bars.</param>
    /// <param name="barsDepth_mm">The depth used when there are no tendons.</param>
    /// <param name="strands">The capacity tendons.</param>
    /// <param name="tendons">The tendon reading; required whenever there are strands.</param>
    private static FlexuralSteel FlexuralSteelOf(
        ConcreteSection section,
        ProjectFacts project,
        IEnumerable<CPGeom> bars,
        double barsDepth_mm,
        IReadOnlyList<CPGeom> strands,
        TendonReading? tendons
    ) {
        // With no strands, the bars alone make up both the governing and the cracking steel, at
        // the caller's bar depth.
        if (strands.Count == 0) {
            var total = ProvidedSteelOf(ProvidedSteel.TensionPartition, section, bars, project);
            return new(barsDepth_mm, Provided: total, Bars: total);
        }
        var units = PerMetreUnits.For(project.IsSlab);
        var barPieces = bars.ToList();
        var barArea = ProvidedSteelOf(ProvidedSteel.TensionBars, section, barPieces, project);
        // Whenever strands are present, the tendon reading must be supplied.
        if (tendons is null) {
            throw new UnreachableException();
        }
        var fp01k = tendons.Fp01k;
        var strandArea = strands.Sum(strand => strand.Area.SquareMillimeters);
        // The tendon area is converted to an equivalent reinforcing-steel area from fp01k and the
        // bar fyk, so it can sum with the bars.
        var equivalent = ProvidedSteel.PretensionedEquivalentArea(strandArea, fp01k, project.ReinforcementFyk, units);
        var forCracking = ProvidedSteel.TensionPartition.OfBarsAndPretensioned(barArea, equivalent, units);

        var equivalentArea_mm2 = equivalent.Evaluate();
        var barAreaSum = barPieces.Sum(bar => bar.Area.SquareMillimeters);
        // With zero bar area the bar centroid is set to 0 to avoid dividing by zero. Its weight in
        // the combined centroid is then the bar area, which should also be zero.
        var barCentroid = barAreaSum > 0
            ? barPieces.Sum(bar => bar.Area.SquareMillimeters * bar.Centroid.Y.Millimeters) / barAreaSum
            : 0;
        // Strands are non-empty on this path, so the divisor is their summed area.
        var strandCentroid = strands.Sum(
            strand => strand.Area.SquareMillimeters * strand.Centroid.Y.Millimeters
        ) /
                             strandArea;
        // This weights each centroid by its area over the combined area. For example, 1000 mm² of
        // bars at y = 50 and 500 mm² of equivalent tendon at y = 100, over a combined 1500, give
        // (50000 + 50000) / 1500 ≈ 66.7 mm.
        var tensionCentroid = ((barArea.Evaluate() * barCentroid) + (equivalentArea_mm2 * strandCentroid)) /
                              forCracking.Evaluate();
        var sectionBottom_mm = section.Points.Min(point => point.Y.Millimeters);
        var sectionTop_mm = section.Points.Max(point => point.Y.Millimeters);
        // The depth is measured from whichever face lies farther from the tension centroid, so one
        // formula serves sagging and hogging. For example, with faces at y = 0 and 500 and a
        // centroid at 60, max(440, 60) = 440 mm.
        var tensionDepth_mm = Math.Max(sectionTop_mm - tensionCentroid, tensionCentroid - sectionBottom_mm);
        // Positionally the combined bars-and-tendons area goes to Governing and the bars-only area
        // to ForCracking. This is the reverse of what the local names suggest, so check the
        // record's parameter order before swapping them.
        return new(tensionDepth_mm, forCracking, barArea);
    }

    /// <summary>
    /// Builds a ULS check's provided-steel expression from a capacity piece set, the piece geometries the section's reinforcement reading resolved to.
    /// </summary>
    /// <param name="steel">The provided-steel partition to build.</param>
    /// <param name="section">The member's concrete section, which lists the analysis engine's rebar geometry for the member.</param>
    /// <param name="pieces">The piece set to total, drawn from the same reading as <paramref name="section"/>.</param>
    /// <param name="project">The project the member reads.</param>
    /// <remarks>
    /// A bar keeps its individual diameter from the analysis engine's per-bar geometry; a slab's bars resolve back to their layers.
    /// Only the bars the piece set draws in feed the sum.
    /// </remarks>
    private static StepExpr ProvidedSteelOf(
        ProvidedSteel steel,
        ConcreteSection section,
        IEnumerable<CPGeom> pieces,
        ProjectFacts project
    ) {
        // Pieces are matched by reference, not by value. A copied geometry never matches, and two
        // bars with identical coordinates stay distinct, so the pieces must come from the same
        // reading as the section.
        var held = pieces.ToHashSet<object>(ReferenceEqualityComparer.Instance);
        // A section bar counts only if its own geometry object is in the piece set. Pieces with no
        // section bar behind them add nothing.
        var bars = section.LumpedReinforcementGeometries.Where(bar => held.Contains(bar.Geom)).ToList();
        if (!project.IsSlab) {
            return steel.OfBars(bars.Select(bar => bar.Diameter), PerMetreUnits.Total);
        }
        // A slab's bars are traced back to their layers by centroid and totalled per layer.
        var layered = SlabBarLayerBands.AtBars(
            project.SlabLayers,
            section,
            bars.Select(bar => bar.Centroid)
        );
        return steel.OfLayers(layered.Layers);
    }

    /// <summary>
    /// This overload totals the detailing bars directly, without going through the section's
    /// geometry.
    /// </summary>
    private static StepExpr ProvidedSteelOf(ProvidedSteel steel, ProjectFacts project) =>
        steel.OfBars(
            project.Detailing.Value.Bars.Select(bar => Length.FromMillimeters(bar.Diameter_mm)),
            PerMetreUnits.For(project.IsSlab)
        );

    /// <summary>Separates the no-case-data outcome from per-case findings and withheld cases.</summary>
    private static (
        ReinforcementLimitStatus Status,
        ReinforcementLimitGoverning PerCase,
        WithheldCases? Grout
        ) ResolveReinforcementLimit(
            ConcreteSection? section,
            IReadOnlyList<IDesignCase> ulsLoadCases,
            double fctm_MPa,
            double fctEff_MPa,
            double fyk_MPa,
            double Ac_mm2,
            double h_mm,
            MemberType memberType,
            MinimumEccentricityMode minimumEccentricityMode,
            CheckContext<SectionCheckInput, IDesignCase> ctx
        ) {
        // With no section or no ULS case there is nothing to rank, so no withheld-case list is
        // produced either.
        if (section is null || ulsLoadCases.Count == 0) {
            return (ReinforcementLimitStatus.NoCaseData, default, null);
        }
        var units = PerMetreUnits.For(memberType == MemberType.Slab);
        var basis = ctx.Basis;
        var crackSpacing = CrackSpacing(basis, RhoPEffRule.Floored);
        // The ranking lambda fills this map as a side effect, keyed by case Id: the area charted
        // beside the governing case's limits.
        var chartedByCase = new Dictionary<Guid, StepExpr>();
        // The ranking fills this list with the cases it withholds. It is read only after ranking
        // finishes.
        var hardClozes = new List<string>();

        var ruling = CheckRunner<SectionCheckInput, IDesignCase>.Rank<ReinforcementLimitsResult>(
            ctx,
            ulsLoadCases,
            CheckRunner<SectionCheckInput, IDesignCase>.WhereTheGroutSettles(
                loadCase => {
                    // The case's tensile zone sets b_t and d; its tension bars (and pretensioned
                    // strands on that side) are the steel graded.
                    var actions = UlsDesignActions.For(loadCase, section, memberType, minimumEccentricityMode);
                    var frame = TensileZoneFrame.Resolve(section, actions.N, actions.Mx, actions.My, crackSpacing);
                    if (frame.MeanTensionZoneWidth() is not { } bt || frame.Partition.Bars.Count == 0)
                        return null;
                    var centroid = section.ElasticCentroid.Y;
                    var strands = PretensionedStrands(section, basis.Prestress?.Tendons,
                        strand => frame.TensionFaceIsTop ? strand.Centroid.Y > centroid : strand.Centroid.Y < centroid);
                    var steel = FlexuralSteelOf(section, basis.Project, frame.Partition.Bars, frame.D.Millimeters, strands,
                        basis.Prestress?.Tendons);
                    chartedByCase[loadCase.Id] = steel.Bars;
                    var minArm = EC2DetailingChecker.BuildUniaxialMinReinforcement(
                        bt.Millimeters, steel.D_mm, fctm_MPa, fyk_MPa, steel.Provided, units, loadCase.Name, frame.TensionFaceIsTop);
                    return EC2DetailingChecker.BuildReinforcementLimits(
                        minArm, steel.Bars, Ac_mm2, units, basis.DesignCode.NationalAnnex.BeamMaximumReinforcement);
                },
                hardClozes
            ),
            GoverningPick.FirstEvaluated
        );
        var grout = CheckRunner<SectionCheckInput, IDesignCase>.GroutWithheld(hardClozes);
        // When no case yields a governing finding, the member is reported as net compression, not
        // as missing data.
        return ruling is { } governing
            ? (ReinforcementLimitStatus.PerCase, new ReinforcementLimitGoverning(governing.Case, governing.Payload, chartedByCase[governing.Case.Id]), grout)
            : (ReinforcementLimitStatus.NetCompression, default, grout);
    }

    /// <summary>Folds the unbound-cloze warning into resolved results.</summary>
    private static DesignCheckResult BesideTheGrout(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        DesignCheckResult resolved,
        WithheldCases? grout
    ) =>
        grout is null
            ? resolved
            // An unexpected status reading here means the ranking lambda or resolver broke: name that defect.
            : ctx.BesideWithheld(
                resolved,
                grout,
                () => throw new UnreachableException($"A reinforcement-limits row resolved to {resolved.Status}: Row only ever returns Pass or Fail.")
            );

    /// <summary>
    /// The brittle utilisation's M_Rd and the cracking moment behind it. The cracking moment rides along for the colour gradient only, so an
    /// incomputable M_Rd reads as "no resistance to speak of" and the row still renders; the row's <b>Resist</b> carries the actual outcome.
    /// </summary>
    private static (
        double M_Cr_KNm,
        LoadAxisMomentResistance Result
        ) BrittleFailureMoments(ConcreteSection section, Force N, Torque Mx, Torque My) {
        // The load's own resultant axis anchors the cracking branch's sense.
        var bendingAxis = UlsFailureStateResolver.BendingAxisFromLoads(Mx, My);
        // A prestressed section takes its cracking moment at zero axial force. Every other section
        // is taken as sagging.
        var cracking = section is PrestressedSection prestressed
            ? prestressed.CalculateCrackingMoment(UnitsNet.Force.Zero, bendingAxis)
            : section.CalculateCrackingMoment(bendingAxis, BendingSense.Sagging);
        // Only the magnitude feeds the colour gradient; the sign is dropped.
        var M_Cr_KNm = Math.Abs(cracking.KilonewtonMeters);
        try {
            var M_Rd = Math.Abs(
                section
                    .UltimateBendingCapacity(N, bendingAxis)
                    .M_xy.KilonewtonMeters
            );
            return (M_Cr_KNm, new LoadAxisMomentResistance.Solved(UnitsNet.Torque.FromKilonewtonMeters(M_Rd)));
        } catch (AxialCapacityExceededError) {
            // The applied axial force alone exceeds the section's capacity.
            return (M_Cr_KNm, new LoadAxisMomentResistance.AxialCapacityExceeded());
        } catch (AnalysisError error) {
            // Non-convergence is logged and the row still renders, with NotConverged as its
            // outcome.
            Log.Warning(
                error,
                "§9.2.1.1 general-regime M_Rd solve did not converge; reporting brittle utilization as unbounded."
            );
            return (M_Cr_KNm, new LoadAxisMomentResistance.NotConverged());
        }
    }

    /// <summary>
    /// Builds the detailing columns every per-member pass writes through.
    /// </summary>
    /// <remarks>
    /// A slab takes the slab detailing checks plus its links and link-mandrel rows; every other member takes the reinforcement limits,
    /// bar spacing, tendon spacing, cover, links and link-mandrel rows.
    /// </remarks>
    internal static List<DesignCheckResult> CalculateDetailingChecks(
        SectionCheckInput basis,
        RichResultsBuilder rich
    ) {
        DesignCheckResult MissingInputFor(DesignCheckType type, MissingInputReason reason) =>
            CheckContext<SectionCheckInput, IDesignCase>
                .For(basis, rich, type)
                .MissingInput(reason);

        var project = basis.Project;
        var detailing = project.Detailing.Value;
        // A slab returns here with its own checks plus the links and link-mandrel rows. It never
        // gets the reinforcement-limits, bar-spacing or cover rows built below.
        if (project.IsSlab) {
            var slabChecks = CalculateSlabDetailingChecks(basis, rich);
            slabChecks.Add(LinksRow(CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DetailingStirrups)));
            slabChecks.Add(LinkMandrelRow(basis, rich));
            return slabChecks;
        }
        var detailingChecks = new List<DesignCheckResult>();
        var barCount = detailing.Bars.Count;
        var linksEnabled = detailing.Links.IsEnabled;
        var sectionWidth_mm = detailing.SectionWidth_mm;
        var requiredCover_mm = detailing.NominalCover.Required_mm(null);
        // When links are disabled, a zero link diameter keeps them out of the limits and spacing
        // geometry.
        var linkDiameter_mm = linksEnabled ? detailing.Links.Diameter_mm : 0;
        // The limits row is always written. With no bars it carries the missing-input reason
        // instead of a result.
        AppendReinforcementLimitsRow(
            detailingChecks,
            basis,
            rich,
            sectionWidth_mm,
            requiredCover_mm,
            linkDiameter_mm,
            barCount == 0 ? NoReinforcementReason : null
        );
        // The bar-less path writes the same rows in the same order as the full path, so the
        // columns line up. Cover is still checked if some measurable cover element exists.
        if (barCount == 0) {
            detailingChecks.Add(MissingInputFor(DetailingBarSpacing, NoReinforcementReason));
            TendonSpacingRow.AddTo(detailingChecks, basis, rich);
            detailingChecks.Add(
                detailing.HasMeasurableCoverElement
                    ? CoverRow(basis, rich)
                    : MissingInputFor(DetailingCover, NoReinforcementReason)
            );
            detailingChecks.Add(MemberLinksRow(basis, rich));
            detailingChecks.Add(LinkMandrelRow(basis, rich));
            return detailingChecks;
        }
        var barSpacingContext = CheckContext<SectionCheckInput, IDesignCase>.For(
            basis,
            rich,
            DetailingBarSpacing
        );
        // With no resistance cases, the orientation is left unknown rather than guessed.
        var clearSpanOrientation = barSpacingContext.ResistanceCases().Count == 0
            ? MemberOrientation.Unknown
            // A compression member's open cage is fabricated and read as a column
            : CompressionMemberCombination(barSpacingContext) is not null
                ? MemberOrientation.Vertical
                : MemberOrientation.Horizontal;
        detailingChecks.Add(
            BarSpacingRow.ForBeam(
                basis,
                rich,
                MemberTypeCapabilities.HostsStirrupCage(project.MemberType),
                barCount,
                sectionWidth_mm,
                requiredCover_mm,
                linkDiameter_mm,
                clearSpanOrientation
            )
        );
        TendonSpacingRow.AddTo(detailingChecks, basis, rich);
        detailingChecks.Add(CoverRow(basis, rich));
        detailingChecks.Add(MemberLinksRow(basis, rich));
        detailingChecks.Add(LinkMandrelRow(basis, rich));
        return detailingChecks;
    }

    /// <summary>
    /// The beam's links row, with the lap note for the transverse steel. A member with no bars has no laps, so no note accompanies its row.
    /// </summary>
    private static DesignCheckResult MemberLinksRow(SectionCheckInput basis, RichResultsBuilder rich) {
        var full = LinksRow(CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DetailingStirrups));
        var detailing = basis.Project.Detailing.Value;
        return detailing.Bars.Count == 0
            ? full
            : LapRules.WithDetailNote(full, LapRules.TransverseSteelNote(basis.Section, detailing.Laps));
    }

    /// <summary>
    /// The links' bend ceiling: diameter against the mandrel they bend around. Greyed when the member places no links: there is nothing to bend.
    /// </summary>
    private static DesignCheckResult LinkMandrelRow(SectionCheckInput basis, RichResultsBuilder rich) {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DetailingLinkMandrel);
        var links = basis.Project.Detailing.Value.Links;
        // The row is also greyed when the member type hosts no stirrup cage, even if links are
        // enabled.
        if (!links.IsEnabled || !MemberTypeCapabilities.HostsStirrupCage(basis.Project.MemberType)) {
            return ctx.NothingToCheck("No links to bend");
        }
        var mandrel = EC2DetailingChecker.BuildLinkMandrel(links.Diameter_mm, links.BendDiameter_mm);
        return ctx.GeometryRow(mandrel.UtilizationRatio, mandrel, null, null);
    }

    /// <summary>
    /// The links row for every member type: the slab path where the member owes no minimum shear reinforcement or places no closed links,
    /// the beam minimum-shear-reinforcement check, or the column link rules for a compression member.
    /// </summary>
    private static DesignCheckResult LinksRow(CheckContext<SectionCheckInput, IDesignCase> ctx) {
        var basis = ctx.Basis;
        var project = basis.Project;
        var detailing = project.Detailing.Value;
        var linksEnabled = detailing.Links.IsEnabled;
        // This branch covers members that owe no minimum shear reinforcement and any member whose
        // links are not closed links. Such a member is sent to the slab cage check only if it has
        // links and hosts a stirrup cage.
        if (!MemberTypeCapabilities.OwesMinimumShearReinforcement(project.MemberType) ||
            detailing.Links is not LinksReading.ClosedLink workmen) {
            if (!linksEnabled || !MemberTypeCapabilities.HostsStirrupCage(project.MemberType)) {
                return ctx.WithClause("6.2.1(4)")
                    .NotRequired("Not required for slabs per EC2 6.2.1(4).");
            }
            return SlabLinksRow(ctx);
        }
        var compression = CompressionMemberCase(ctx);
        // Missing input applies when there is no capacity reinforcement at all. It also applies
        // when a member has no bars but either places links or carries compression.
        if (!detailing.HasCapacityReinforcement ||
            (detailing.Bars.Count == 0 && (linksEnabled || compression is not null))) {
            return ctx.MissingInput(NoReinforcementReason);
        }
        // An unlinked compression member fails outright: every corner bar must be held by a link.
        if (compression is not null && !linksEnabled) {
            return ctx.WithClause("9.5.3(6)")
                .GeometryRow(
                    new RowUtilization.Unbounded(
                        new UnboundedCause.Stated(
                            "EC2 9.5.3(6) requires a link around every corner bar, and none is placed."
                        )
                    ),
                    null,
                    null,
                    DetailingCopy.CompressionMemberWithoutLinks(ColumnRegime(compression, project))
                );
        }
        // An unlinked beam still runs the minimum-shear check, which returns unbounded because no
        // planes exist.
        if (!linksEnabled) {
            return BeamLinksRow(ctx.WithClause("9.2.2(5)"), caveat: null);
        }
        // Without a placed cage, a column has no spacing to check. A beam is still checked, with a
        // caveat that no links count.
        if (detailing.PlacedCage.Value is null) {
            return compression is not null
                ? ctx.NothingToCheck(
                    "No cage is placed, so there is no link spacing or ratio to verify."
                )
                : BeamLinksRow(
                    ctx.WithClause("9.2.2(5)"),
                    caveat: "No cage is placed, so no links count toward the minimum shear reinforcement."
                );
        }
        if (compression is null) {
            return BeamLinksRow(ctx, caveat: null);
        }
        // A linked column is checked against the column link rules.
        var section = basis.Section;
        if (section is null) {
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        }
        // Max and Min never see an empty list here: a compression member with no bars already
        // returned missing input above.
        var barDiameters = detailing.Bars.Select(b => b.Diameter_mm).ToList();
        var result = EC2DetailingChecker.BuildColumnLinks(
            basis.DesignCode.NationalAnnex.ColumnLinkSpacing,
            workmen.Diameter_mm,
            workmen.Spacing_mm,
            barDiameters.Max(),
            barDiameters.Min(),
            // The least lateral dimension of the section.
            Math.Min(detailing.SectionWidth_mm, project.SectionHeight_mm),
            project.TotalBarArea_mm2,
            project.GrossArea_mm2,
            basis.ConcreteGrade.Fck_MPa,
            // A zone the input does not say is read at a lap where the section has one, else clear of both.
            workmen.ColumnZone == Eurocode2.Detailing.ColumnLinkZone.Uncharted
                ? detailing.Laps.IsEmpty ? Eurocode2.Detailing.ColumnLinkZone.ClearOfBoth : Eurocode2.Detailing.ColumnLinkZone.AtLap
                : workmen.ColumnZone,
            detailing.ColumnBarRestraint.FarthestFromAHeldBar_mm(
                section,
                workmen.LegCount,
                basis.LoadCases.Where(lc => lc.LimitState == LimitState.ULS)
            )
        );
        return ctx.WithClause(result.GoverningClause)
            .GeometryRow(result.UtilizationRatio, result, ColumnRegime(compression, project), null);
    }

    /// <summary>
    /// A beam's links row: the minimum-shear-reinforcement check across the link planes the member's loads drive, resolved
    /// through <see cref="ShearOptionsFor"/>. <paramref name="caveat"/> stands for the placement question the check cannot ask.
    /// </summary>
    private static DesignCheckResult BeamLinksRow(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        string? caveat
    ) {
        var basis = ctx.Basis;
        var section = basis.Section;
        if (section is null) {
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        }
        var gate = LinkPlanesOf(basis);
        // With no planes, the unreinforced check fills the row as unbounded. Without a caveat it
        // shows the notes; with one it shows the shortfall and keeps the caveat.
        if (gate is null) {
            var unreinforced = basis.DesignCode.CheckMinimumShearReinforcementWithoutLinks(
                UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa),
                basis.Project.Detailing.Value.LinkFyk
            );
            return ctx.GeometryRow(
                new RowUtilization.Unbounded(new UnboundedCause.Stated(caveat ?? "No stirrups provided.")),
                unreinforced,
                caveat is null ? unreinforced.Notes : unreinforced.Shortfall,
                caveat
            );
        }
        var options = ShearOptionsFor(basis, regime: null);
        var result = basis.DesignCode.CheckMinimumShearReinforcement(section, options, gate);
        // A null result from the linked check is reported as bars on one side only.
        return result is null
            ? ctx.MissingInput(BarsOnOneSideReason)
            : ctx.GeometryRow(result.UtilizationRatio, result, result.Notes, caveat);
    }

    /// <summary>
    /// The planes the links row is measured across, one per shear direction the member's loads drive: the vertical legs for
    /// <c>Vy</c>, the outer horizontal legs for <c>Vx</c>. Null when a direction has no placed legs, which the caller reads as
    /// no links at all.
    /// </summary>
    private static IReadOnlyList<LinkPlane>? LinkPlanesOf(SectionCheckInput basis) {
        var project = basis.Project;
        var planes = new List<LinkPlane>();
        foreach (var axis in
            LinkDetailingDirections.Of(basis.LoadCases, project.MemberType)) {
            var legs = axis switch {
                ShearAxis.Vy => project.StirrupsY.Value,
                ShearAxis.Vx => project.OuterLinkHorizontalLegs.Value,
            };
            // One direction without placed legs voids every plane, and the caller then treats the
            // member as having no links. If the loads drive no direction, the list comes back
            // empty, not null.
            if (legs is null) {
                return null;
            }
            planes.Add(new(axis, legs));
        }
        return planes;
    }

    /// <summary>
    /// A slab's row: the EC2 9.3.2 shear reinforcement limits checked against the slab's placed cage.
    /// </summary>
    private static DesignCheckResult SlabLinksRow(CheckContext<SectionCheckInput, IDesignCase> ctx) {
        var basis = ctx.Basis;
        var project = basis.Project;
        if (!project.Detailing.Value.HasCapacityReinforcement) {
            return ctx.MissingInput(NoSlabLayersReason);
        }
        var section = basis.Section;
        if (section is null) {
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        }
        var recorded = project.StirrupsY.Value;
        if (recorded is null) {
            return ctx.NothingToCheck(
                "No cage is placed, so there is no link spacing or ratio to verify."
            );
        }
        // The slab check reads the recorded cage in place of the options' default stirrups.
        var options = ShearOptionsFor(basis, regime: null) with { ProvidedStirrups = recorded };
        var result = basis.DesignCode.CheckSlabShearReinforcement(
            section,
            options,
            Length.FromMillimeters(project.SectionHeight_mm)
        );
        // A null slab result is reported as missing slab layers.
        if (result is null) {
            return ctx.MissingInput(NoSlabLayersReason);
        }
        // The badge cites the clause of the governing limit.
        return ctx.WithClause(
                result.GoverningLimit switch {
                    StirrupDetailingLimit.MinimumRatio => "9.3.2(2)",
                    StirrupDetailingLimit.LongitudinalSpacing => "9.3.2(4)",
                    StirrupDetailingLimit.TransverseLegSpacing => "9.3.2(5)",
                    StirrupDetailingLimit.SlabDepth => "9.3.2(1)",
                }
            )
            .GeometryRow(result.UtilizationRatio, result, result.Notes, null);
    }
}
