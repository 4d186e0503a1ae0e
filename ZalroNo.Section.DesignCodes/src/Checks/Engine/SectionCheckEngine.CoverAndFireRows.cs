using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DesignCodes.EN1168;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Performs the actual section design analysis.
///
/// <para>This class resolves each check range into representative normal-force and bending-moment pairs,
/// compares those pairs with sampled strength interaction rows (so bending ledgers are not mistaken
/// for a single capacity regardless of the axial force), evaluates shear, torsion, combined shear and
/// bending checks, builds the shear envelope report, calculates punching shear, and returns the structured
/// <see cref="DesignCheckResult"/> objects used by the Blazor interface.</para>
///
/// <para>Most public methods are thin entry points that resolve the required inputs, update the active
/// normal-force range count, call one of the lower-level check calculations, persist the resulting
/// <see cref="DesignCheckResult"/>, and return the stored result. The lower-level calculator is also
/// useful for follow-up screening calculations, such as running a cheap fixed-axial-force bending check
/// before deciding which cover or transfer bridge should be evaluated.</para>
/// </summary>
public static partial class SectionCheckEngine
{
    #region Safeguards against breached covers.

    /// <summary>
    /// Builds the project's cover row from a checked basis, disclosing the assumptions the basis
    /// carried when the cover was taken as placed and no design case depended on it.
    /// </summary>
    internal static DesignCheckResult CoverRow(SectionCheckInput basis, RichResultsBuilder rich)
    {
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.DetailingCover);
        // Under AllButTheStrands the strand sentence becomes the caveat, unless the judged row
        // already has one. In that case it is added as a detail note, so the earlier caveat is not
        // replaced.
        return basis.Project.Cover.Value switch
        {
            CoverReading.EveryItem { Result: var result } => JudgedCoverRow(basis, context, result),
            CoverReading.AllButTheStrands { Result: var result } =>
                JudgedCoverRow(basis, context, result) is var row && row.Disclosure?.Caveat is not null
                    ? LapRules.WithDetailNote(row, "Strand cover not checked: the strands are accepted as placed.")
                    : row with
                    {
                        Disclosure = DesignCheckDisclosure.For(
                            "Strand cover not checked: the strands are accepted as placed.", row.Disclosure?.DetailNote),
                    },
            CoverReading.OnlyStrands => context.SwitchedOff(
                "Not checked: the strands are accepted as placed.", CheckSwitch.StrandDetailing),
        };
    }

    private static DesignCheckResult JudgedCoverRow(
        SectionCheckInput basis,
        CheckContext<SectionCheckInput, IDesignCase> coverCtx,
        CoverAdequacyResult cover) =>
        cover.Verdict.Match(() => coverCtx.GeometryRow(cover.UtilizationRatio, cover),
            // The reference work travels with the verdict (FigureBasis); the note asks for the remedy.
            () => coverCtx.GeometryRow(cover.UtilizationRatio, cover,
                detailNote: "Raise the cover, revise the reference, or disclose the assumption."),
            () => coverCtx.CouldNotEvaluateGeometryRow("The cover could not be read for every bar, link and tendon.", popup: cover));
    #endregion

    #region Robustness under fire.

    /// <summary>
    /// When no fire class is chosen, or fire design is off, each requested type still yields its
    /// own row. This way the report keeps one line per check.
    /// </summary>
    internal static IEnumerable<DesignCheckResult> FireRows(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        IReadOnlyList<DesignCheckType> types,
        Func<FireClass, IEnumerable<DesignCheckResult>> rows) =>
        basis.Project.Fire switch
        {
            FireDesign.Classed { Chosen: var fireClass } => rows(fireClass),
            FireDesign.NoClass => types.Select(type =>
                CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, type).MissingInput(
                    MissingInputReason.FireClass("No fire class is chosen."))),
            FireDesign.Off => types.Select(type =>
                CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, type).SwitchedOff(
                    "Fire design is off.", CheckSwitch.FireDesign)),
        };

    /// <summary>
    /// The thickness row comes first, followed by the axis distance and support shear rows, in that
    /// order.
    /// </summary>
    internal static IEnumerable<DesignCheckResult> HollowCoreFireRows(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank, FireClass fireClass,
        CancellationToken ct) =>
        [
            HollowCoreFireThicknessRow(basis, rich, plank, fireClass),
            ..HollowCoreSectionFireRows(basis, rich, plank, fireClass, ct),
        ];

    internal static IEnumerable<DesignCheckResult> HollowCoreSectionFireRows(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank, FireClass fireClass,
        CancellationToken ct) => [
        CalculateFireStrandAxisDistanceCheck(basis, rich, plank, fireClass, ct),
        CalculateFireShearAtSupportCheck(basis, rich, plank, fireClass, ct)];

    /// <summary>
    /// The minimum-thickness row alone, on its own section basis.
    /// </summary>
    internal static IEnumerable<DesignCheckResult> HollowCoreFireThicknessRows(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank) =>
        FireRows(basis, rich, [DesignCheckType.FireSlabThickness],
            fireClass => [HollowCoreFireThicknessRow(basis, rich, plank, fireClass)]);

    private static DesignCheckResult HollowCoreFireThicknessRow(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank, FireClass fireClass) =>
        CalculateFireSlabThicknessCheck(
            CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(
                basis, rich, DesignCheckType.FireSlabThickness),
            plank, fireClass);

    #endregion

    #region Fire. Shear at the support (EN 1168, G.2).

    /// <summary>
    /// EN 1168 G.2 Table G.2: the shear of an ending slab under fire, headed by the slab's depth.
    /// </summary>
    internal static DesignCheckResult CalculateFireShearAtSupportCheck(SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank slab, FireClass fireClass, CancellationToken ct) =>
        AtFirstCheckedSection(EvaluateFireShearAtSupportCheck(basis, rich, slab, fireClass, ct));

    private static DesignCheckResult EvaluateFireShearAtSupportCheck(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank slab, FireClass fireClass,
        CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireShearAtSupport);

        // A null row means the duration is below R 60.
        var row = HollowCoreFireShear.RowAt(fireClass.Duration);
        // Below R 60 the shear at the support needs no verification at all (G.1.3).
        if (row is null)
        {
            return ctx.NotRequired("Below R 60 the shear at the support needs no verification (EN 1168 G.1.3).");
        }

        // A null limit means the slab depth lies outside the depths the table covers.
        var limit = HollowCoreFireShear.R(row, Length.FromMillimeters(slab.OverallHeight_mm));

        // No normative fallback outside the table's depths, since a wrong V_Rd,c looks to be right.
        if (limit is null)
        {
            return ctx.NotImplemented("Not verified: Table G.2 covers slabs 160 to 400 mm deep (EN 1168 G.2).");
        }

        // The one row on the page (EN 1168 Table G.2 Note 2: strands cut at the ends,
        // 70 mm of support, 1.88 cm²/m of tie).
        var fireCases = FireCases(ctx);

        // The critical fire combination is the one with the highest shear over V_Rd,c, not the
        // highest shear. A combination that carries no shear at all has nothing to check and falls
        // to nothing-to-check rather than no-applicable-case, as the governing helper cannot tell
        // the two apart.
        return RankWebShear(
            ctx,
            basis,
            slab,
            fireCases,
            NoFireCombinationReason,
            () => fireCases.Any(CarriesTorque)
                ? ctx.MissingInput(NoShearInFireCombinationReason)
                : ctx.NothingToCheck("Shear is zero in every fire combination."),
            (section, geometry, h, V_Ed_fi, options, torsion, _) => basis.DesignCode.CheckHollowCoreFireShear(
                section, geometry, h, V_Ed_fi, options, torsion, limit),
            "Table G.2 of the informative Annex G assumes strands cut at the slab ends, a 70 mm support length and 1.88 cm²/m of longitudinal tie reinforcement at about mid-height (EN 1168 G.2 Note 2).",
            null,
            ct);
    }

    /// <summary>
    /// The list is materialised so the callers can count it and walk it more than once without
    /// evaluating the cases again. The fire combination is an accidental one (EN 1990 6.11), so
    /// only accidental cases flagged as fire combinations are kept.
    /// </summary>
    internal static List<TCase> FireCases<TInput, TCase>(CheckContext<TInput, TCase> ctx)
        where TInput : ICheckInput<TCase>
        where TCase : class, IDesignCase =>
        [.. ctx.EvaluatedCases(LimitState.ACC).Where(lc => lc.IsFireCombination)];

    #endregion

    /// <summary>
    /// The axis-distance row of a hollow core slab in fire (EN 1168, G.1.2): every strand in
    /// the lower half, at the stress <c>s = M⁺×2/(h×a)</c> the combination's positive moment
    /// buys, divided by the cold bending resistance the bending row reads at the same
    /// section, must draw an <c>a_50%</c> no deeper than the slab's own (Table G.1, Note 1).
    /// </summary>
    private static DesignCheckResult CalculateFireStrandAxisDistanceCheck(
        SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank slab, FireClass fireClass, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireStrandAxisDistance);
        var soffit_mm = slab.Body.Soffit.Millimeters;
        var allStrands = slab.Placements.Select(p => new FireStrand(
            Length.FromMillimeters(p.Y_mm - soffit_mm), Area.FromSquareMillimeters(p.Area_mm2))).ToList();
        // The axis distance is measured from the soffit, and only levels at or below half the
        // depth count. For example, in a 200 mm slab a strand 40 mm above the soffit is kept,
        // while one at 120 mm is dropped.
        var strands = allStrands.Where(s => s.A.Millimeters <= slab.OverallHeight_mm / 2d).ToList();
        if (strands.Count is 0)
        {
            return ctx.NotImplemented("Not verified: the axis distance is verified for strands in the lower half of the slab, and it holds none.");
        }

        // Steel in the lower half counts too. The tensile reinforcement is the strands' side of the
        // same equation.
        var allBars = slab.Bars.Select(b => new FireSteelLevel(
            Length.FromMillimeters(b.Y - soffit_mm), Area.FromSquareMillimeters(b.Area))).ToList();
        var bars = allBars.Where(b => b.A.Millimeters <= slab.OverallHeight_mm / 2d).ToList();
        // Null steel tells the axis distance check to read strands only. This happens whenever no
        // bar lies in the lower half.
        var steel = bars.Count > 0 ? new HollowCoreFireBars(bars, basis.Project.ReinforcementFyk) : null;

        // Cores nowhere as wide as the webs leave the slab without an a_50% level, and the
        // axis distance is then not verified.
        Length? cores_mm = null;
        // A slab without cores keeps cores_mm null and needs no a_50% level. Only a cored slab can
        // fail here.
        if (slab.Body.HasCores)
        {
            if (slab.Body.A50Level() is not { } a50)
            {
                return ctx.NotImplemented("Not verified: the cores are nowhere as wide as the webs, so the slab has no $a_{50\\%}$ level (EN 1168 G.1.2).");
            }

            cores_mm = a50;
        }

        // The axis distance row is demand-driven: it requires the fire combination's own positive
        // moment, so without a fire combination there is an input to add.
        var fireCases = FireCases(ctx);
        // The demand comes only from fire combinations, so the row cannot be judged without one.
        if (fireCases.Count is 0)
        {
            return ctx.MissingInput(NoFireCombinationReason);
        }

        // One fire case in tension stops the whole row, and the first such case gives the row its
        // name. The message then depends on whether that case still bends about x.
        if (fireCases.FirstOrDefault(lc => RegimeBasis(basis).Of(lc) is ForceRegime.Tension) is { } under)
        {
            return ctx.NotImplemented(ForceRegime.Bends(under.Forces.Mx_kNm)
                ? FireCheckCopy.TensionWithMoment(under.Name!)
                : FireCheckCopy.TensionWithoutSagging(under.Name!));
        }

        // The readings need the bonded ULS section, so without it the row reports missing input
        // rather than a verdict.
        if (basis.UlsBondedSection is not { } section)
        {
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        }

        var readings = FireReadings(basis, rich, section, fireCases);

        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        // Any case that has no bending resistance or falls below 350 °C stops the whole row at
        // once. So when ranking is reached, results holds an entry for every fire case, and the
        // lookup inside the ranking cannot miss.
        foreach (var lc in fireCases)
        {
            ct.ThrowIfCancellationRequested();
            var reading = readings[lc.Id];

            // The row's fire arm is the case's own positive moment; without a bending resistance
            // the case has none.
            if (FireDemand(basis, reading) is not { } arm)
            {
                return ctx.NoBendingResistance(lc.Name!, lc.Id, "No bending resistance could be resolved for the fire combination.");
            }

            var result = HollowCoreFireAxisDistance.Check(
                fireClass.Duration, strands, cores_mm, arm,
                slab.StrandFpk, slab.StrandFp01k, basis.DesignCode.GetSteelSafetyFactor(), steel);

            // Below §5.2(8)'s 350 °C the reduction factors stop running (application
            // boundary): temperature profiles would be needed.
            if (result is null)
            {
                // The bond is read from the case that fell below 350 °C, not from a governing
                // case, since none has been ranked yet.
                return ctx.NotImplemented("Not verified: $\\theta_{cr}$ is below 350 °C, where temperature profiles are needed (EN 1992-1-2 §5.2(8)).") with
                {
                    Bond = AnchorageBond(basis, reading),
                };
            }

            results[lc.Id] = result;
        }

        // The slab is verified only where every case is.
        var governing = CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(
            ctx,
            fireCases, lc => results[lc.Id],
            StrandAxisDistanceNote(steel is not null,
                strandsLeftOut: strands.Count < allStrands.Count,
                barsLeftOut: bars.Count < allBars.Count),
            ct);

        // If the governing id has no reading, the row is returned without a bond.
        var withActions = readings.TryGetValue(governing.GoverningLoadCaseId, out var governingReading)
            ? AnchorageBond(basis, governingReading)
            : null;
        return withActions is null ? governing : governing with { Bond = withActions };
    }

    /// <summary>
    /// The two left-out notes never both appear. When bars above mid-depth are dropped, the steel
    /// sentence wins even if strands were dropped as well, since steel here covers the strands too.
    /// </summary>
    private static string StrandAxisDistanceNote(bool readsBars, bool strandsLeftOut, bool barsLeftOut) =>
        string.Join(" ", new string?[]
        {
            readsBars
                ? "The steel stress divides by the cold bending resistance the bending row reads at this section."
                : "The strand stress divides by the cold bending resistance the bending row reads at this section.",
            barsLeftOut
                ? "Steel above mid-depth is not counted."
                : strandsLeftOut
                    ? "Strands above mid-depth are not counted."
                    : null,
        }.OfType<string>());

    /// <summary>The arm's concrete stress and tendon stress for a fire combination.</summary>
    internal static AnchorageReading FireReading(
        SectionCheckInput basis,
        ZalroNo.Section.Analysis.ConcreteSection section,
        ZalroNo.Section.DesignCodes.Checks.IDesignCase fireCase) =>
        ReadAnchorage(basis, section, UlsDesignActions.For(
            fireCase, section, basis.Project.MemberType, basis.Project.MinimumEccentricity));

    /// <summary>
    /// The bending demand the fire moment divides by: the sagging arm with the largest positive moment,
    /// read against the cold bending resistance. Without a sagging arm there is no demand to read.
    /// </summary>
    internal static FireBendingDemand? FireDemand(SectionCheckInput basis, AnchorageReading reading)
    {
        // The arms list is taken as non-empty, and the arm with the largest moment about x is the
        // candidate sagging arm.
        var arm = reading.Actions.Arms.MaxBy(arm => arm.Mx.KilonewtonMeters)!;
        // Null and NoSagging mean different things. Null means the bending resistance could not be
        // resolved, and the caller then stops the row with NoBendingResistance. NoSagging is a
        // demand in its own right and is passed on to the axis distance check. A moment must be
        // both positive and bending under ForceRegime.Bends to count as sagging.
        return arm.Mx.KilonewtonMeters > 0 && ForceRegime.Bends(arm.Mx.KilonewtonMeters)
            ? Demand(basis, reading, arm)
            : new FireBendingDemand.NoSagging();
    }

    /// <summary>The hogging arm's demand, read where Table G.1 Note 3 draws the upper half's reinforcement stress.</summary>
    internal static FireBendingDemand FireHoggingDemand(SectionCheckInput basis, AnchorageReading reading)
    {
        // This method is only meant to be called when a hogging arm exists. Its caller must check
        // first, because a zero or positive minimum moment, or one that does not bend, throws.
        var arm = reading.Actions.Arms.MinBy(arm => arm.Mx.KilonewtonMeters)!;
        if (arm.Mx.KilonewtonMeters >= 0 || !ForceRegime.Bends(arm.Mx.KilonewtonMeters))
        {
            throw new InvalidOperationException("The upper half is read only under a hogging arm.");
        }

        return Demand(basis, reading, arm)!;
    }

    private static FireBendingDemand? Demand(SectionCheckInput basis, AnchorageReading reading, UlsDesignActions actions)
    {
        // Slabs read their results per metre width, so the demand and the resistance share one
        // unit.
        var options = new BendingCalculationOptions(LedgeNodeFactor, 1.0)
        {
            Units = PerMetreUnits.For(basis.Project.IsSlab),
            LoadPath = basis.Project.UlsLoadPath,
            Version = basis.DesignCode.Version,
            AxisLetters = basis.AxisLetters,
        };
        var bendingResult = BendingCalculator.CheckBendingDesign(reading.Section, actions, options, default);

        // A bending calculation that is not valid gives null, and the caller reports that as a
        // missing bending resistance.
        return bendingResult.IsValid
            ? new FireBendingDemand.Bending(
                Magnitude(FireMoment(actions, options)), Magnitude(bendingResult.Mx_Rd.Expr))
            : null;

        // The drawn magnitudes are what span the row.
        static Expr Magnitude(Expr m) => m.Evaluate() < 0 ? Expr.Abs(m) : m;
    }

    /// <summary>
    /// The fire case's design moment, with the minimum-eccentricity floor applied where it overrides,
    /// and shifted by the tensile force shift where the actions carry one.
    /// </summary>
    private static Expr FireMoment(UlsDesignActions actions, BendingCalculationOptions options)
    {
        var units = options.Units;
        var floorActions = new FloorActions { actions = actions, options = options, units = units };

        // The arms are tried in order. The first arm must stay ahead of the second, because the
        // second matches any shift. A floor that was not applied is ignored, and the raw
        // combination moment is used.
        return (actions.TensileShift, actions.EccentricityFloor) switch
        {
            // The floor is the section's bare moment, which the shift then re-arms.
            (var shift, var floorEx and { WasApplied: true }) when shift is not null => shift.Moment(
                "M_Ed,fi",
                MinimumMoment(floorEx, "M_Ed,0", ref floorActions), units),
            (var shift, _) when shift is not null => shift.Moment(
                "M_Ed,fi",
                Expr.Var("M_Ed,fi,comb", shift.Bare.KilonewtonMeters, units.MomentLabel) with { Label = "fire combination bending moment" },
                units),
            (_, var floorEx and { WasApplied: true }) => MinimumMoment(floorEx, "M_Ed,fi", ref floorActions),
            _ => Expr.Var("M_Ed,fi", actions.Mx.KilonewtonMeters, units.MomentLabel) with { Label = "design bending moment in fire" },
        };
    }

    /// <summary>
    /// Minimum overall depth of a hollow core slab for fire resistance (EN 1168 G.1.1, Table G.1).
    /// No topping or screed is credited, as the section holds none (Table G.1 Note 1).
    /// </summary>
    private static DesignCheckResult CalculateFireSlabThicknessCheck(
        CheckContext<SectionCheckInput, IDesignCase> ctx, HollowCorePlank slab, FireClass fireClass)
    {
        // An R rating sets no thickness (§5.7.1(2)).
        if (!IsSeparating(fireClass))
        {
            // Only REI classes go on to the depth check.
            return ctx.NotRequired("An R class sets no thickness for fire (EN 1992-1-2 §5.7.1(2)).");
        }

        // The slab's width and area are passed with its depth, so the result can carry its own
        // figures.
        var result = HollowCoreFireThickness.Check(
            fireClass.Duration,
            Length.FromMillimeters(slab.OverallHeight_mm),
            Length.FromMillimeters(slab.OverallWidth_mm),
            slab.AreaExpr);

        // This row is judged on geometry only, so no load case governs it.
        return ctx.GeometryRow(
            result.UtilizationRatio, result,
            "No topping or screed is credited: the section holds none (EN 1168 Table G.1 Note 1). Integrity at the joints between slabs is not verified (EN 1992-1-2 §4.6).",
            null);
    }

    #region Fire. Bending axis distance (EN 1168, G.1.2).

    /// <summary>Whether the duration is given for loss of both separating and load bearing capacity (§5.7.1(2)); an R rating's applicability clauses name the load bearing duration.</summary>
    internal static bool IsSeparating(FireClass fireClass) => fireClass.Function switch
    {
        FireFunction.R => false,
        FireFunction.REI => true,
    };

    /// <summary>Reads each fire combination's arm once: shared by the axis distance check and its report's arms table.</summary>
    internal static Dictionary<Guid, AnchorageReading> FireReadings(
        SectionCheckInput basis, RichResultsBuilder rich, ZalroNo.Section.Analysis.ConcreteSection section,
        IReadOnlyList<ZalroNo.Section.DesignCodes.Checks.IDesignCase> fireCases)
    {
        // Case ids must be unique, because ToDictionary throws on a duplicate key.
        var readings = fireCases.ToDictionary(lc => lc.Id, lc => FireReading(basis, section, lc));
        // SetItems only adds or overwrites entries under these case ids. A case whose reading is
        // not cracked leaves any earlier entry under its id in place.
        rich.CrackedAtTheAnchorage = rich.CrackedAtTheAnchorage.SetItems(
            readings.Where(r => r.Value is AnchorageReading.Cracked).Select(r => new KeyValuePair<Guid, UlsDesignActions>(r.Key, r.Value.Actions)));
        return readings;
    }
    #endregion

    #region Concrete shear (EN 1992-1-1, 6.2.2).

    /// <summary>
    /// Determines shear strength for the governing shear force across shear envelope range,
    /// calculates the related tangential stress, and records detailed shear results for later UI report output.
    ///
    /// <para>The input resolver decides which end or the middle provides the governing shear force. It
    /// also resolves the governing normal force friendly with that same shear force: the shear check uses
    /// the governing axial force.</para>
    /// </summary>
    internal static DesignCheckResult CalculateHollowCoreWebShearCheck(SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank, CancellationToken ct) =>
        AtFirstCheckedSection(EvaluateHollowCoreWebShearCheck(basis, rich, plank, ct));

    /// <summary>The topped hollow core slab's web shear (EN 1992-1-1, 6.2.2), the cores and topping splitting the width exactly as they do the bending check and the punching critical perimeter.</summary>
    internal static DesignCheckResult CalculateHollowCoreToppedWebShearCheck(SectionCheckInput basis, RichResultsBuilder rich, HollowCorePlank plank, CancellationToken ct) =>
        AtFirstCheckedSection(EvaluateHollowCoreToppedWebShearCheck(basis, rich, plank, ct));

    #endregion
}
