using System.Collections.Immutable;

using UnitsNet;

using ZalroNo.DesignCodes;

using ZalroNo.Section.DesignCodes;

using ZalroNo.Section.DesignCodes.Checks;

using ZalroNo.Section.DomainObjects;

using ZalroNo.Section.DomainObjects.LoadCases;

using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

/// <summary>
///     The loads acting on a member, laid out along and across its slab: its self-weight, section
///     by section where cuts are taken, any joint grout, the core fill, the cast topping and the
///     member's own loads.
/// </summary>
internal static class SlabLoads
{
    /// <summary>
    ///     Every load acting on the member: its self-weight from transfer on, the joint grout the
    ///     published self-weight leaves out, the core fill and the cast topping from erection on,
    ///     and the member's own loads, each laid onto the slab.
    /// </summary>
    public static ImmutableArray<ActingLoad> Of(MemberDefinition definition, SectionFacts facts, FreeEdges.Stated freeEdges)
    {
        // Uncut, the whole length is one uniform piece; cut, there is one piece per run, each at
        // its own concrete area beside the whole section's.
        var own = facts.Cuts switch
        {
            SectionCuts.NotTaken _ => new[]
            {
                new EccentricLoad(
                    BeamLoad.Linear.Uniform(
                        0.0,
                        definition.Length_m,
                        definition.SelfWeight.PerMetre(facts.ConcreteArea_m2, facts.ConcreteArea_m2)))
            }.ToImmutableArray(),
            SectionCuts.Taken cuts => cuts.Runs.Select(run => new EccentricLoad(
                BeamLoad.Linear.Uniform(
                    run.From_m,
                    run.To_m,
                    definition.SelfWeight.PerMetre(run.ConcreteArea_m2, facts.ConcreteArea_m2))))
                .ToArray()
                .ToImmutableArray()
        };
        var across = Across(definition, facts, freeEdges);
        // The fill is laid across the slab built just above, so Across must run first.
        var fill = CoreFillOf(definition, facts, across).ToArray().ToImmutableArray();
        // Even when it varies run by run, the grout stays one acting load under one id, with a
        // piece per run.
        ImmutableArray<ActingLoad> grout = JointGroutOf(facts, definition.SelfWeight) switch
        {
            null => [],
            SelfWeightAlong.Uniform weight =>
                [
                    JointGroutLoad(
                        [
                            new EccentricLoad(BeamLoad.Linear.Uniform(0.0, definition.Length_m, weight.Downward_kNPerM))
                        ])
                ],
            SelfWeightAlong.Varying weight =>
                [
                    JointGroutLoad(
                        weight.Runs.Select(run => new EccentricLoad(
                                BeamLoad.Linear.Uniform(
                                    run.From_m,
                                    run.To_m,
                                    run.Downward_kNPerM)))
                            .ToArray()
                            .ToImmutableArray())
                ]
        };
        // The self-weight is always present and always first, acting from transfer on.
        List<ActingLoad> loads = [new(MemberDefinition.SelfWeightId, new LoadAction.Permanent(),
            StageWindow.StartingIn(Stage.Transfer), new SlabLoad(own, new Spreading.OverTheSlab()))];
        foreach (ActingLoad axn in grout)
        {
            loads.Add(axn);
        }

        // Where neither end is filled, no core fill load is added at all, rather than an empty one
        // under its id.
        if (!fill.IsEmpty)
        {
            loads.Add(new(MemberDefinition.CoreFillId, new LoadAction.Permanent(), StageWindow.StartingIn(Stage.Erection),
                new SlabLoad(fill, new Spreading.OverTheSlab())));
        }

        foreach (ActingLoad axn in ToppingOf(definition, facts))
        {
            loads.Add(axn);
        }

        // Only ledge line loads carry a per-ledge share; every other load leaves it null.
        loads.AddRange(definition.Loads.Select(load => new ActingLoad(load.Id, load.Action, load.Window,
                load.OnSlab(definition.Length_m, across))
            { OnEachLedge = (load as MemberLoad.LedgeLine)?.OnEachLedge(definition.Length_m, across) }));
        return [.. loads];
    }

    /// <summary>
    ///     The cast topping as one permanent load from erection on, wet, with its cured weight
    ///     beside it: carried per metre along each of its runs at that run's width and
    ///     eccentricity. Nothing where no topping is cast.
    /// </summary>
    private static IEnumerable<ActingLoad> ToppingOf(MemberDefinition definition, SectionFacts facts)
    {
        if (definition.Topping is not MemberTopping.Cast topping)
        {
            yield break;
        }

        // The runs are worked out once and shared by the wet and the cured weights.
        var runs = ToppingRunsOf(definition, facts);
        // The wet weight is the load that acts; the cured weight only rides along beside it.
        yield return new ActingLoad(MemberDefinition.ToppingWeightId, new LoadAction.Permanent(),
            StageWindow.StartingIn(Stage.Erection), all(true))
        {
            CuredTopping = all(false)
        };

        SlabLoad all(bool wet)
        {
            // The unit weight turns on whether a mesh is given and whether the concrete is wet.
            double unitWeight = new ConcreteWeight(topping.Mesh is not null, wet).UnitWeight_kNPerM3;
            // Per metre this is unit weight times thickness times width: 25 kN/m³ × 0.06 m × 1.2 m
            // = 1.8 kN/m.
            return new SlabLoad(
                runs.Select(run => new EccentricLoad(
                        BeamLoad.Linear.Uniform(
                            run.From_m,
                            run.To_m,
                            unitWeight * topping.Thickness_m * run.Width_m),
                        run.Eccentricity_m))
                    .ToArray()
                    .ToImmutableArray(),
                new Spreading.OverTheSlab());
        }
    }

    /// <summary>
    ///     The cast topping's unit weight and its weight along the member, wet and cured;
    ///     <c>null</c> where no topping is cast. The weight varies run by run where the topping
    ///     states runs, else it is uniform at the member's width.
    /// </summary>
    public static ToppingWeight? ToppingWeightOf(MemberDefinition definition, SectionFacts facts)
    {
        if (definition.Topping is not MemberTopping.Cast topping)
        {
            return null;
        }

        // This tests the same condition as ToppingRunsOf, so when it is false the runs hold just
        // the one default run at the member's width.
        bool stated = facts.Topping?.Runs is { IsEmpty: false };
        var runs = ToppingRunsOf(definition, facts);
        double unitWeight(bool wet) => new ConcreteWeight(topping.Mesh is not null, wet).UnitWeight_kNPerM3;
        // Stated runs always give a varying weight, even when only one run is stated.
        SelfWeightAlong weightAlong(bool wet) => stated
            ? new SelfWeightAlong.Varying(
                runs.Select(run => new SelfWeightRun(
                        run.From_m,
                        run.To_m,
                        unitWeight(wet) * topping.Thickness_m * run.Width_m))
                    .ToArray()
                    .ToImmutableArray())
            : new SelfWeightAlong.Uniform(unitWeight(wet) * topping.Thickness_m * runs[0].Width_m);

        // Wet and cured are worked out side by side, with the same runs and thickness.
        return new ToppingWeight(unitWeight(true), unitWeight(false), weightAlong(true), weightAlong(false));
    }

    /// <summary>
    ///     The stated topping's runs along the member, or where none is stated the whole length
    ///     at the member's width and no eccentricity.
    /// </summary>
    private static ImmutableArray<ToppingLoadRun> ToppingRunsOf(MemberDefinition definition, SectionFacts facts) =>
        facts.Topping?.Runs is { IsEmpty: false } runs
            ? runs
            : [new ToppingLoadRun(0.0, definition.Length_m, facts.Width_m, 0.0)];

    /// <summary>
    ///     The mortar in the joints as one permanent load, acting from <see cref="Stage.FinalShort" /> on.
    /// </summary>
    private static ActingLoad JointGroutLoad(ImmutableArray<EccentricLoad> pieces) =>
        new(MemberDefinition.JointGroutId, new LoadAction.Permanent(),
            StageWindow.StartingIn(Stage.FinalShort), new SlabLoad(pieces, new Spreading.OverTheSlab()));

    /// <summary>
    ///     The joint grout the published self-weight does not already carry: where a published
    ///     figure states a <see cref="JointGrout.Grouted" /> joint heavier than itself, the
    ///     difference, laid along the member as the self-weight is; else <c>null</c>.
    /// </summary>
    public static SelfWeightAlong? JointGroutOf(
        SectionFacts facts, MemberSelfWeight selfWeight) =>
        selfWeight is MemberSelfWeight.Published published
                && published.Joints is JointGrout.Grouted quantity
                && quantity.Downward_kNPerM > published.Downward_kNPerM
            ? SelfWeightOf(
                facts,
                new MemberSelfWeight.Typed(quantity.Downward_kNPerM - published.Downward_kNPerM))
            : null;

    /// <summary>
    ///     The self-weight acting along the member: uniform unless cuts are taken, else run by run
    ///     at each run's concrete area.
    /// </summary>
    public static SelfWeightAlong SelfWeightOf(SectionFacts facts, MemberSelfWeight selfWeight) => facts.Cuts switch
    {
        SectionCuts.NotTaken _ =>
            new SelfWeightAlong.Uniform(selfWeight.PerMetre(facts.ConcreteArea_m2, facts.ConcreteArea_m2)),
        SectionCuts.Taken cuts => new SelfWeightAlong.Varying(
            cuts.Runs.Select(run => new SelfWeightRun(
                    run.From_m,
                    run.To_m,
                    selfWeight.PerMetre(run.ConcreteArea_m2, facts.ConcreteArea_m2)))
                .ToArray()
                .ToImmutableArray())
    };

    /// <summary>
    ///     The slab upon its beams for the across-slab checks: its own centre and the concrete
    ///     either side of it, run by run along the member's own profile.
    /// </summary>
    private static SlabAcross Across(
        MemberDefinition definition, SectionFacts facts, FreeEdges.Stated freeEdges) =>
        facts.Cuts switch
        {
            SectionCuts.NotTaken _ => new SlabAcross(
                0.0,
                facts.Width_m,
                facts.NominalToRealWidthOffset_m,
                facts.JointAllowance_m,
                freeEdges,
                [
                    new AcrossRun(
                        double.NegativeInfinity,
                        double.PositiveInfinity,
                        0.0,
                        [Everywhere])
                ],
                facts.IsBeam,
                facts.LedgeBearings),
            SectionCuts.Taken cuts => new SlabAcross(
                cuts.SlabCentre_m,
                facts.Width_m,
                facts.NominalToRealWidthOffset_m,
                facts.JointAllowance_m,
                freeEdges,
                cuts.Runs.Select((run, index) => new AcrossRun(
                        index == 0 ? double.NegativeInfinity : run.From_m,
                        index == cuts.Runs.Length - 1 ? double.PositiveInfinity : run.To_m,
                        run.Eccentricity_m,
                        ConcreteLeftIn(definition, run, cuts.SlabCentre_m)))
                    .ToArray()
                    .ToImmutableArray(),
                facts.IsBeam,
                facts.LedgeBearings)
        };

    /// <summary>The whole across run of the slab, the block to either side of its centre line.</summary>
    private static AcrossSpan Everywhere { get; } = new(double.NegativeInfinity, double.PositiveInfinity);

    /// <summary>
    ///     The spans of concrete across one run, measured from the slab centre, left between the
    ///     blocks cut out at the run's middle; blocks running the member's whole length are not
    ///     counted.
    /// </summary>
    private static ImmutableArray<AcrossSpan> ConcreteLeftIn(
        MemberDefinition definition, CutRunWeight run, double slabCentre_m)
    {
        // Blocks are picked by the run's midpoint, so a block covering only part of a run counts
        // for the whole run or not at all.
        double middle_m = (run.From_m + run.To_m) / 2;
        ImmutableArray<AcrossSpan>.Builder pieces = ImmutableArray.CreateBuilder<AcrossSpan>();
        // Starting at negative infinity makes the first span reach out past the near side of the
        // slab.
        double edge = double.NegativeInfinity;
        foreach (var block in definition.Blocks.Where(
                     block => block.Covers(middle_m) && !block.RunsTheLengthOf(definition.Length_m)).OrderBy(block => block.FromY_m))
        {
            // A gap is added only where the next block starts beyond the furthest edge reached so
            // far, so overlapping or touching blocks never yield an empty or backward span.
            if (block.FromY_m - slabCentre_m > edge)
            {
                pieces.Add(new AcrossSpan(edge, block.FromY_m - slabCentre_m));
            }

            // Math.Max keeps a block nested inside a wider earlier one from pulling the edge back:
            // after blocks at 0.2–0.4 and 0.25–0.3 the edge stays at 0.4.
            edge = Math.Max(edge, block.ToY_m - slabCentre_m);
        }

        // The last span always runs to positive infinity, so with no blocks the result is the
        // single whole span, as Everywhere is.
        pieces.Add(new AcrossSpan(edge, double.PositiveInfinity));
        return pieces.ToImmutable();
    }

    /// <summary>The core fill at either end of the member, as loads across the slab.</summary>
    private static IEnumerable<EccentricLoad> CoreFillOf(
        MemberDefinition definition, SectionFacts facts, SlabAcross slab)
    {
        double length_m = definition.Length_m;
        var fills = new[]
        {
            (definition.FinalBearings.LeftFill, left: true),
            (definition.FinalBearings.RightFill, left: false)
        };

        foreach (var (bearing, left) in fills)
        {
            // The negated comparison skips a zero, negative or NaN core area alike.
            if (bearing is not ZalroNo.Section.DesignCodes.Checks.MemberRows.CoreFill.Filled filled
                || !(facts.LargestCoreArea_m2 > 0))
            {
                continue;
            }

            // The fill is clamped to the member's length so its extent never runs past either end:
            // a 1.5 m fill on a 1.2 m member covers 0–1.2.
            double length = Math.Min(filled.Length.Meters, length_m);
            // Left fills from the start, right back from the end: a 0.5 m fill on a 6 m member
            // covers 0–0.5 or 5.5–6. The area is cores times the largest core, so 2 cores at 0.03
            // m² give 0.06 m².
            var fill = new MemberLoad.CoreFill(
                MemberDefinition.CoreFillId,
                new LoadAction.Permanent(),
                StageWindow.StartingIn(Stage.Erection),
                left ? new Extent.Between(0.0, length) : new Extent.Between(length_m - length, length_m),
                new Footprint.FullWidth(),
                filled.Cores * facts.LargestCoreArea_m2,
                new ConcreteWeight(true, true));
            foreach (EccentricLoad piece in fill.OnSlab(length_m, slab).Pieces)
            {
                yield return piece;
            }
        }
    }
}
