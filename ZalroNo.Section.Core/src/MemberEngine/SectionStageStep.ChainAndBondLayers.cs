/*
 * Works out the prestress states for a pretensioned member's section stage step, then checks them.
 * A stage-0 step at transfer gives each tendon's stress just after release, and ReleasedLayers
 * turns those stresses into transmission lengths, transfer forces and anchorage lengths on each
 * strand layer. StepChain advances the later stages with relaxation, creep, shrinkage and any
 * topping concrete, and SharedChain routes that step through _rows.Shared when it is present.
 * BondLayers splits strand layers by bonded length, and Checks runs the design checks on one or
 * both sides of the cut.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// Runs a stage-0 step with the transfer concrete, short-term duration, zero axial force and
    /// zero moment. Creep, shrinkage and each level's relaxation enter as symbols whose value is 0,
    /// so the solved state holds only the elastic shortening at release. levels sets how many
    /// relaxation entries are passed.
    /// </summary>
    private static ImmutableArray<CalcValue<Pressure>> ReleasedStresses(
        AemmStageStep released,
        int levels,
        StageConcrete transfer,
        double transferAge_days)
    {
        // Any result other than Solved is treated as a section that cannot be built.
        var state = released.Step(new StageStepInput(
            stage: 0,
            startAge_days: transferAge_days,
            concreteModulus_MPa: transfer.Modulus,
            strengthAtLoading_MPa: transfer.Strength,
            effectiveTensileStrength_MPa: transfer.TensileStrength,
            duration: new LoadDuration.ShortTerm(),
            ageingCoefficient: AgeingCoefficient,
            creepCoefficients: [new CalcExpr(
                Expr.Var(new SymbolDef("\\varphi", "0", true), 0) with { Label = "creep at the instant of release" },
                1)],
            shrinkageIncrement_permille: new CalcExpr(
                Expr.Var(new SymbolDef("\\Delta\\varepsilon", "cs", true), 0) with { Label = "shrinkage at the instant of release" },
                1),
            relaxationLosses: [.. Enumerable.Range(0, levels).Select(_ =>
                Expr.Named(
                    new SymbolDef("\\Delta\\sigma", "pr", true),
                    Expr.Var(new SymbolDef("\\Delta\\sigma", "pr", true), 0, "MPa") with { Label = "relaxation at the instant of release" },
                    UnitConversion.Megapascals)
                    .AsCalcValue<Pressure>())],
            n_kN: 0,
            moment: new SustainedMoment(0, 0, 0),
            inherited: new InheritedStageState.NoneAtTransfer()))
            is StageStepResult.Solved solved
            ? solved.State
            : throw new SectionConstructionException(
                "The member's section does not build. Fix the section under Profile first.");

        // One σ_pm0 per tendon, in the order the solved state lists its tendons at start.
        return [.. state.Uncracked.TendonsAtStart.Select(tendon => (Expr.Step(
            "σ_pm0",
            tendon.Stress.Expr,
            "Tendon stress immediately after transfer: the member's release, bed relaxation deducted, on the transformed section",
            UnitConversion.Megapascals) with { EurocodeRef = "EC2 5.10.3" }).AsCalcValue<Pressure>())];
    }

    /// <summary>
    /// Each layer must hold at least one tendon id, because its transmission lengths use the σ_pm0
    /// of its first tendon. The anchorage length builds on the upper transmission length and the
    /// design stress developed by the grade.
    /// </summary>
    private static ImmutableArray<StrandLayer> ReleasedLayers(
        ImmutableArray<StrandLayer> layers,
        Func<Guid, CalcValue<Pressure>> sigma_pm0Of,
        Func<Guid, double> areaOf_m2,
        CalcValue<Pressure> f_ctd_t,
        StrandRelease release,
        PrestressingSteelGrade grade)
    {
        var sigma_pd = EC2StrandAnchorage.DevelopedStress(EC2PrestressingSteel.DesignLaw(grade));
        return [.. layers.Select((layer, n) =>
        {
            // A single layer gets no label suffix; otherwise the suffix is 1-based, so the third
            // layer gets "3".
            var suffix = layers.Length == 1 ? null : $"{n + 1}";

            var lengths = EC2TransmissionLength.For(
                layer.NominalDiameter, sigma_pm0Of(layer.TendonIds[0]), f_ctd_t, release, layer.Bond, suffix);

            return layer with
            {
                TransmissionLengths = lengths,
                TransferForce = layer.TendonIds.Aggregate(
                    Force.Zero,
                    (sum, id) => sum + Area.FromSquareMeters(areaOf_m2(id)) * sigma_pm0Of(id).Value),
                AnchorageLength = EC2StrandAnchorage.AnchorageLength(
                    lengths.Upper, layer.NominalDiameter, layer.FinalStress,
                    layer.BondStrength, sigma_pd, suffix),
            };
        })];
    }

    /// <summary>
    /// Packs the stage, position, ages, sustained moment and the inherited state (or null when
    /// nothing is inherited) into a ChainAt key, and hands it with the solver to Shared.
    /// </summary>
    private StageStepResult SharedChain(
        AemmStageStep chain,
        ImmutableArray<double> tensioned_MPa,
        SectionInput<SectionStageState> input,
        int k,
        InheritedStageState inherited,
        CalcExpr shrinkage,
        bool whole) => Shared(new ChainAt(
            input.X_m,
            input.Stage,
            whole,
            input.Record.StartAge_days,
            input.End.Age_days,
            input.Sustained,
            new LinkTrialLevers.Same(inherited is InheritedStageState.From from ? from.State : null)),
        () => StepChain(chain, tensioned_MPa, input, k, inherited, shrinkage));

    /// <summary>
    /// With no _rows.Shared present, solve simply runs on every call.
    /// </summary>
    private T Shared<T>(object at, Func<T> solve) where T : class =>
        _rows.Shared is { } levers ? levers.Shared(at, solve) : solve();

    /// <summary>
    /// Steps the chain to stage k, using one relaxation increment per tensioned stress and creep
    /// coefficients for the actions applied in stages 0 to k.
    /// </summary>
    private StageStepResult StepChain(
        AemmStageStep chain,
        ImmutableArray<double> tensioned_MPa,
        SectionInput<SectionStageState> input,
        int k,
        InheritedStageState inherited,
        CalcExpr shrinkage)
    {
        var concrete = _concreteIn[input.Stage];
        var start_days = input.Record.StartAge_days;
        var end_days = input.End.Age_days;

        // The relaxation interval is passed in hours: start 28 days and end 365 days become 672 h
        // and 8760 h.
        ImmutableArray<CalcValue<Pressure>> relaxationIncrements =
        [.. tensioned_MPa.Select(tensioned => EC2RelaxationCalculator.OverInterval(
            new RelaxationInitialStress.AtTensioning(Pressure.FromMegapascals(tensioned)), _grade, _relaxationClass,
            start_days * 24,
            end_days * 24))];

        var laterConcrete = ImmutableArray<LaterConcreteInput>.Empty;
        // Only stages with topping concrete add a later concrete, and they require the topping's
        // ageing data or they throw.
        if (_toppingIn[input.Stage] is { } topping)
        {
            var ageing = input.Ageing.Topping
                ?? throw new InvalidOperationException("Composite stages need the topping's ageing.");
            laterConcrete =
            [
                new(
                    topping.Modulus,
                    topping.TensileStrength,
                    AgeingCoefficient,
                    [.. Enumerable.Range(Stages.ChainOrdinal(Stage.FinalShort), k - Stages.ChainOrdinal(Stage.FinalShort) + 1).Select(
                        applied => ageing.PhiForActionAppliedIn(Stages.StageAtOrdinal(applied, input.Stage))
                            ?? throw new InvalidOperationException(
                                "The topping needs the creep coefficient for each composite stage."))],
                    ageing.ShrinkageIncrement_permille),
            ];
        }

        return chain.Step(new StageStepInput(
            stage: k,
            startAge_days: start_days,
            concreteModulus_MPa: concrete.Modulus,
            strengthAtLoading_MPa: concrete.Strength,
            effectiveTensileStrength_MPa: concrete.TensileStrength,
            duration: input.Stage == Stage.FinalShort ? new LoadDuration.ShortTerm() : new LoadDuration.Sustained(),
            ageingCoefficient: AgeingCoefficient,
            creepCoefficients: [.. Enumerable.Range(0, k + 1).Select(
                applied => input.Ageing.PhiForActionAppliedIn(Stages.StageAtOrdinal(applied, input.Stage)))],
            shrinkageIncrement_permille: shrinkage,
            relaxationLosses: relaxationIncrements,
            n_kN: 0,
            moment: input.Sustained,
            inherited: inherited,
            laterConcretes: laterConcrete));
    }

    /// <summary>
    /// Models one tendon as a pretensioned strand with the given bonded length and heat-curing
    /// loss.
    /// </summary>
    private static TendonLayer Tendon(
        PrestressingSteelGrade grade,
        double y_m,
        double area_m2,
        double stress_MPa,
        double bondedLength_m,
        StepExpr heatCuringLoss)
    {
        // A square of the tendon's area, centred at its level.
        var half_m = Math.Sqrt(area_m2) / 2;
        var square = Polygons.CreatePolygon(new Coordinate[]
        {
            new(-half_m, y_m - half_m),
            new(half_m, y_m - half_m),
            new(half_m, y_m + half_m),
            new(-half_m, y_m + half_m),
            new(-half_m, y_m - half_m),
        });
        var strand = EC2PrestressingSteel.Create(grade, Pressure.FromMegapascals(stress_MPa));
        return new TendonLayer(
            new StrandGeometry(new CPGeom(square, strand), strand),
            new TendonBond.Pretensioned(bondedLength_m))
        {
            HeatCuringLoss = heatCuringLoss,
        };
    }

    /// <summary>
    /// Drops the last coordinate, which on a closed ring repeats the first.
    /// </summary>
    private static ImmutableArray<SectionPoint> Vertices(LineString ring) =>
        [.. ring.Coordinates.Take(ring.Coordinates.Length - 1).Select(c => new SectionPoint(c.X, c.Y))];

    private static (ImmutableArray<StrandLayer> Layers, BondedLengths Lengths) BondLayers(
        CutVariant variant,
        ImmutableArray<double> bondedLength_m)
    {
        // Bonded lengths and level areas are matched to LevelIds by index, so both arrays must
        // line up with it. A repeated id makes ToImmutableDictionary throw.
        var lengthOf = variant.LevelIds
            .Select((id, i) => KeyValuePair.Create(id, bondedLength_m[i]))
            .ToImmutableDictionary();
        var areaOf = variant.LevelIds
            .Select((id, i) => KeyValuePair.Create(id, variant.LevelArea_m2[i]))
            .ToImmutableDictionary();

        ImmutableArray<StrandLayer> layers = [.. variant.Layers.SelectMany(layer => SplitByBond(layer, lengthOf, areaOf))];
        // Each resulting layer's bonded length is read from its first tendon. SplitByBond makes
        // that length shared by every tendon in the layer.
        return (layers, new BondedLengths([.. layers.Select(layer => Length.FromMeters(lengthOf[layer.TendonIds[0]]))]));
    }

    // One layer per distinct bonded length, its forces shared out by area.
    private static IEnumerable<StrandLayer> SplitByBond(
        StrandLayer layer,
        ImmutableDictionary<Guid, double> lengthOf,
        ImmutableDictionary<Guid, double> areaOf)
    {
        // Groups are ordered by ascending bonded length, so the split layers run from shortest to
        // longest.
        var groups = layer.TendonIds
            .GroupBy(id => lengthOf[id])
            .OrderBy(group => group.Key)
            .ToList();
        // When all tendons share one length, the layer is returned as it stands, forces included.
        if (groups.Count == 1)
        {
            return [layer];
        }

        var total_m2 = layer.TendonIds.Sum(id => areaOf[id]);
        return groups.Select(group =>
        {
            // Forces are split by area share. For tendons of 100 mm² each with lengths 0.5 m, 0.5
            // m and 1.0 m, the shares are 2/3 and 1/3. The transmission and anchorage lengths are
            // copied from the original layer unchanged.
            var share = group.Sum(id => areaOf[id]) / total_m2;
            return layer with
            {
                TendonIds = [.. group],
                TransferForce = layer.TransferForce * share,
                FinalForce = layer.FinalForce * share,
            };
        });
    }

    private (ImmutableArray<DesignCheckResult> Checks, ImmutableArray<CheckedStressState> CheckRows)
        Checks(
            SectionInput<SectionStageState> input,
            CutVariant variant,
            int k,
            double l_x,
            ImmutableArray<double> bondedLength_m,
            StageState carried,
            StageState bonded,
            CancellationToken ct)
    {
        // A check fault wraps in CheckFaultedException. Cancellation passes through to the caller untouched.
        try
        {
            // With no change of links plus a shear or torsion jump at the cut, and no marked load
            // at the cut, one pass at the larger side is enough.
            if (!EachSideHasItsOwnLinks(input, variant) && !AMarkedLoadSitsHere(input, variant))
            {
                return ChecksOf(input, variant, new CutSide.Larger(), k, l_x, bondedLength_m, carried, bonded, ct);
            }

            // Otherwise both sides are checked and the governing result is kept. Only the left
            // side's stress rows are returned.
            var (leftChecks, leftRows) = ChecksOf(
                input, variant, new CutSide.JustLeft(), k, l_x, bondedLength_m, carried, bonded, ct);
            var (rightChecks, _) = ChecksOf(
                input, variant, new CutSide.JustRight(), k, l_x, bondedLength_m, carried, bonded, ct);

            return (GoverningSide(leftChecks, rightChecks), leftRows);
        }
        catch (Exception ex) when (
            ex is not OperationCanceledException and not CheckFaultedException)
        {
            // The original exception is kept as the inner exception.
            throw new CheckFaultedException(null, ex);
        }
    }

    /// <summary>
    /// True only when the links vary, the zone just left differs from the zone just right, and at
    /// least one action's shear or torsion differs across the cut.
    /// </summary>
    private static bool EachSideHasItsOwnLinks(SectionInput<SectionStageState> input, CutVariant variant) =>
        variant.LinksVary
        && variant.Member.Links.ZoneAt(new CutSide.JustLeft().ReadAt_m(input.X_m))?.Zone
            != variant.Member.Links.ZoneAt(new CutSide.JustRight().ReadAt_m(input.X_m))?.Zone
        && input.Actions.Any(
            action => action.Forces.VJustLeft_kN != action.Forces.VJustRight_kN
                || action.Forces.TJustLeft_kNm != action.Forces.TJustRight_kNm);

    /// <summary>
    /// True when any marked load near the supports lies within SamePlace_m of the section's
    /// position.
    /// </summary>
    private bool AMarkedLoadSitsHere(SectionInput<SectionStageState> input, CutVariant variant) =>
        MarkedLoadsNearTheSupports(input, variant).Any(near => Math.Abs(near.Load.X_m - input.X_m) <= SamePlace_m);
}
