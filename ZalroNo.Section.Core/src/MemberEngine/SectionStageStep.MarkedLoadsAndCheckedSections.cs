using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    // Point loads on the top face within twice the section height of a support, each
    // marked with that support's position and, where that end is unanchored, the
    // reason its reduction is withheld
    private ImmutableArray<MarkedLoad> MarkedLoadsNearTheSupports(SectionInput<SectionStageState> input,
        CutVariant variant)
    {
        // A cored section takes no reduction for loads near its supports
        if (Facts.LargestCoreArea_m2 > 0d)
        {
            return [];
        }

        var supports = input.Record.Supports;
        // A section 0.5 m deep reaches 1.0 m either side of each support centre. The test below is
        // strict, so a load exactly 1.0 m off a support is not marked.
        var reach_m = 2 * Facts.Height_m;
        // A support end with no anchored reinforcement cannot reduce the shear of a load
        // near it, so the load near that support is withheld, and the row says so by
        // name, per side
        var withheldLeft = input.UnanchoredEnds is null || !input.UnanchoredEnds.Left
            ? null : ShearCheckCopy.NoReductionAtAnUnanchoredEnd("left");
        var withheldRight = input.UnanchoredEnds is null || !input.UnanchoredEnds.Right
            ? null : ShearCheckCopy.NoReductionAtAnUnanchoredEnd("right");
        // Each top-face load is paired with both supports and then filtered, so on a short member
        // a load within reach of both supports is marked twice, once per support.
        return variant.Member.Loads.OfType<MemberLoad.Point>()
            .Where(load => load.OnTheTopFace)
            .SelectMany(load => new[]
            {
                new MarkedLoad(load, supports.Left.X_m, withheldLeft),
                new MarkedLoad(load, supports.Right.X_m, withheldRight),
            })
            .Where(near => Math.Abs(near.Load.X_m - near.Centre_m) < reach_m)
            .ToArray()
            .ToImmutableArray();
    }

    // Each case records the marked loads that lie between the cut and their support,
    // with the shear each supplies at the cut in that case
    private static ImmutableArray<MemberDesignCase> WithLoadsNearASupport(
        ImmutableArray<MemberDesignCase> cases, ImmutableArray<DesignAction> actions,
        double x_m, CutSide side, ImmutableArray<MarkedLoad> marked)
    {
        // With no marked loads, every case is returned unchanged.
        if (marked.IsEmpty)
        {
            return cases;
        }

        return cases.Select(designCase =>
        {
            // A negative index has no action to read, and indexing the array with it would throw,
            // so the case passes through unchanged.
            if (designCase.CaseIndex < 0)
            {
                return designCase;
            }

            var action = actions[designCase.CaseIndex];
            // The side this cut reads its shear from, the point just off the cut on that
            // side, and the sign of that shear
            var fromLeft = side.ShearFromLeft(action.Forces);
            // Reading just off the cut, with strict bounds below, keeps a cut that lies on a load
            // or a support from counting that load.
            var read_m = fromLeft ? x_m - SamePlace_m : x_m + SamePlace_m;
            // A zero shear at the cut gives a sense of zero, which zeroes every gain, so the
            // filter on V_kN drops them all. Otherwise a load's shear counts positive where it
            // agrees in sign with the cut's shear.
            var sense = Math.Sign(fromLeft ? action.Forces.VJustLeft_kN : action.Forces.VJustRight_kN);
            // The loads whose stretch to their support takes in the reading point, each
            // at the value of this case
            var between = marked.Where(load => read_m > Math.Min(load.Centre_m, load.Load.X_m)
                && read_m < Math.Max(load.Centre_m, load.Load.X_m)).ToArray();
            // The first reason a load among them is withheld goes with the row
            var withheld = between.Select(load => load.WithheldBecause).FirstOrDefault(because => because is not null);
            var gains = between.Where(load => load.WithheldBecause is null)
                .Select(load => (load.Load, load.Centre_m, Forces: action.ForcesOf(load.Load.Id)))
                .Select(load => new LoadNearASupport(load.Load.X_m, load.Centre_m,
                    sense * (fromLeft ? load.Forces.VJustLeft_kN : load.Forces.VJustRight_kN)))
                .Where(load => load.V_kN != 0)
                .ToImmutableArray();
            // A withheld load alone still marks the case, so that its row can carry the reason
            // even with no gain.
            return gains.IsEmpty && withheld is null
                ? designCase : designCase with { NearASupport = new LoadsNearASupport(gains, withheld) };
        }).ToImmutableArray();
    }

    // 6.2.3(8) counts the links within the central 0.75 a_v between a load and its
    // support; they are taken from the links placed from the end that support is at
    private ZalroNo.Section.DesignCodes.Checks.DesignCheckResult LinksNearASupport(
        CutVariant variant, SectionCheckInput run, System.Threading.CancellationToken ct)
    {
        // Lazy builds each end's placed links only when a load near that end asks for them, and at
        // most once for this call.
        var fromTheLeft = new Lazy<ImmutableArray<PlacedLink>>(() => BeamEndLinks.FromEnd(
            variant.Member, variant.TemplateAt, left: true));
        var fromTheRight = new Lazy<ImmutableArray<PlacedLink>>(() => BeamEndLinks.FromEnd(
            variant.Member, variant.TemplateAt, left: false));
        return SectionCheckEngine.LinksNearASupport(run, RichResultsBuilder.ForMemberChecks(),
            load =>
            {
                var middle_m = (load.X_m + load.Centre_m) / 2;
                // The window spans 0.75 a_v centred between the load and its support. For example,
                // with the load at 1.0 m, the support at 0.0 m and a_v of 0.8 m, the middle is 0.5
                // m and the half-width 0.3 m, so links from 0.2 m to 0.8 m count, give or take
                // SamePlace_m.
                var half_m = 0.375 * load.A_v_m;
                // The support's half of the member picks the end. A support exactly at mid-length
                // reads from the right.
                return (load.Centre_m < _length_m / 2 ? fromTheLeft : fromTheRight).Value
                    .Where(link => Math.Abs(link.X_m - middle_m) <= half_m + SamePlace_m)
                    .Select(link => link.Cage)
                    .ToImmutableArray();
            },
            ct);
    }

    /// <summary>
    /// The cast throws for any case that is not a MemberDesignCase.
    /// </summary>
    private static LoadsNearASupport? NearASupportOf(IDesignCase designCase) =>
        ((MemberDesignCase)designCase).NearASupport;

    // Where the links and the shear both change at a section, each side runs the same
    // checks, and the worse of each pair governs
    private static ImmutableArray<DesignCheckResult> GoverningSide(
        ImmutableArray<DesignCheckResult> left, ImmutableArray<DesignCheckResult> right)
    {
        // Zip pairs the results by position. Both sides must therefore list the same checks in the
        // same order, or the worse of two unrelated checks would be taken.
        if (left.Length != right.Length
            || left.Zip(right).Any(pair => pair.First.CheckType != pair.Second.CheckType
                || pair.First.DisplayName != pair.Second.DisplayName))
        {
            throw new InvalidOperationException(
                "The two sides of a section where the links and the shear both change ran different checks; "
                + "each side runs the same set.");
        }

        return left.Zip(right, GoverningTable.Worse).ToImmutableArray();
    }

    // What an earlier stage left on this fibre: a crack set in an earlier stage, or
    // none
    private static EarlierCrack EarlierOf(Stage stage, StageState carried,
        Func<int, Stage> crackSetIn) => carried.Crack is CrackState.Cracked cracked
        && cracked.SetInStage < Stages.ChainOrdinal(stage)
            ? new EarlierCrack.In(Stages.Name(crackSetIn(cracked.SetInStage)))
            : new EarlierCrack.None();

    // The key a checked section is shared under: its position, its stage, the carried
    // and bonded states, the sustained moment, AND what an earlier stage left on the fibre
    private static CheckedAt CheckedKey(double x_m, Stage stage, StageState carried, StageState bonded,
        double sustained_kNm, Func<int, Stage> crackSetIn) =>
        new(x_m, stage, new LinkTrialLevers.Same(carried), new LinkTrialLevers.Same(bonded), sustained_kNm,
            EarlierOf(stage, carried, crackSetIn));

    private CheckedSection CheckedSectionOf(double x_m, CutVariant variant, Stage stage,
        StageState carried, StageState bonded, double sustained_kNm, Func<int, Stage> crackSetIn)
    {
        // Two stage states that differ only in an earlier crack give different keys, so a cracked
        // fibre never reuses an uncracked solution.
        var key = CheckedKey(x_m, stage, carried, bonded, sustained_kNm, crackSetIn);
        return Shared(key, () => CheckedSectionSolved(variant, stage, carried, bonded, sustained_kNm, crackSetIn));
    }

    // Shared: every reading at one position calls this, and two solving the same
    // key return the one result.
    private BondedSection BondedSectionOf(double x_m, CutVariant variant, Stage stage,
        StageState carried, StageState bonded, double sustained_kNm, Func<int, Stage> crackSetIn,
        ImmutableArray<double> bondedLength_m, System.Threading.CancellationToken ct)
    {
        var key = new BondedAt(CheckedKey(x_m, stage, carried, bonded, sustained_kNm, crackSetIn));
        return Shared(key, () =>
        {
            // The checked section is itself shared under the same key, so a bonded solve reuses
            // one already solved for another reading.
            var checked_ = CheckedSectionOf(x_m, variant, stage, carried, bonded, sustained_kNm, crackSetIn);
            var (layers, bondedLengths) = BondLayers(variant, bondedLength_m);
            var builder = StageBondBuilder(variant, checked_.Section, checked_.StressPerLevel,
                checked_.StatedUnder, checked_.Tendons, layers);
            return new BondedSection(checked_, layers, bondedLengths, builder, builder.At(bondedLengths, ct));
        });
    }

    // The section as checked in a stage: its strands at the stress the stage's tendons
    // carry, stated under the sustained actions, and cracked where an earlier stage
    // cracked it
    private CheckedSection CheckedSectionSolved(CutVariant variant, Stage stage, StageState carried,
        StageState bonded, double sustained_kNm, Func<int, Stage> crackSetIn)
    {
        // The tendons at the instant the stage is checked at
        var tendons = CheckedInstant.Of(stage) switch
        {
            CheckedInstant.StageStart => bonded.Uncracked.TendonsAtStart,
            CheckedInstant.StageEnd => bonded.Uncracked.Tendons,
        };
        // Levels are paired with tendons by index, so the tendons hold at least as many entries as
        // there are levels, in the same order.
        var stressPerLevel = variant.LevelIds
            .Select((id, i) => new KeyValuePair<Guid, Pressure>(id, tendons[i].Stress.Value))
            .ToImmutableDictionary();
        // The sustained actions the prestress is stated under: the sustained moment only
        var under = MemberCopy.SustainedActions(Stages.Name(stage));
        var sustained = DesignActions.For(new ZalroNo.Section.Core.State.Forces(0, sustained_kNm, 0, 0, 0, 0),
            variant.Template.Project.MemberType);
        var statedUnder = new PrestressStatedUnder.UnderCombination(under, sustained.N, sustained.Mx, sustained.My);
        // A fibre left cracked by an earlier stage stays cracked
        var carriedCrack = EarlierOf(stage, carried, crackSetIn);
        var section = carriedCrack switch
        {
            EarlierCrack.In => variant.SectionIn[stage].WithCarriedCrack(),
            EarlierCrack.None => variant.SectionIn[stage],
        };
        return new CheckedSection(
            Restranded(variant, section, id => EC2PrestressingSteel.Create(_grade, stressPerLevel[id]), statedUnder),
            tendons, stressPerLevel, under, sustained, statedUnder, carriedCrack);
    }

    // The checked section at any position along the member in this stage, shared per
    // solved state; none where the stage did not solve there, and nothing when the
    // input cannot be read at other positions
    private Func<Length, ConcreteSection?>? PeakSectionsFor(SectionInput<SectionStageState> input)
    {
        if (input.UncheckedAt is null)
        {
            return null;
        }

        // Only a stage that solved at that position gives a section. Other outcomes give none.
        return at => input.UncheckedAt(at.Meters).Stages[input.Stage] is StageOutcome<SectionStageState>.Solved
            { State: var solved }
            ? _peakSections.GetValue(solved, solved => CheckedSectionOf(at.Meters, VariantAt(at.Meters),
                input.Stage, solved.Carried, solved.FullyBonded, solved.Sustained_kNm, solved.CrackSetIn).Section)
            : null;
    }

    private Func<string, PrestressedSection, ImmutableArray<SlsStressCase>, SlsStressResults> StressesOf(
        SectionInput<SectionStageState> input, CutSide side, CancellationToken ct)
    {
        LinkTrialLevers? levers = _rows.Shared;
        // With no link trials to share with, the stresses are calculated on every call. Otherwise
        // the calculation is handed to the shared levers under the position, stage, side, path and
        // cases.
        return levers is null
            ? ((_, section, cases) => SlsStressCalculator.Calculate(section, cases, ct))
            : (path, section, cases) => levers.Stresses(new LinkTrialLevers.Sls(input.X_m, input.Stage, side,
                  path, cases), () => SlsStressCalculator.Calculate(section, cases, ct));
    }

    // Shares the run read at this cut with the other link trials there
    private void LeversOf(SectionInput<SectionStageState> input, CutSide side, bool readAtD,
        SectionCheckInput run) => _rows.Shared?.Share(
            new LinkTrialLevers.At(input.X_m, input.Stage, side, readAtD), run);
}
