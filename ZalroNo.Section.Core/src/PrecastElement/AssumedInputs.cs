using System.Collections.Immutable;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The optional inputs a member can leave out.
/// </summary>
public static class AssumedInputs
{
    /// <summary>The representative slab span, in metres, a ledge line is assumed to carry.</summary>
    public const double SlabSpan_m = 18d;

    /// <summary>The characteristic fifth-percentile tensile strength over the mean.</summary>
    public const double CharacteristicOverMeanTensileStrength = 0.7;

    /// <summary>The fire exposure assumed for a classified section that does not state one.</summary>
    public static BeamFireExposure FireExposure => BeamFireExposure.ThreeSides;

    /// <summary>A bearing that is not stated runs dry, on a reinforced in-situ C30/37 beam.</summary>
    public static PrecastBearing Bearing(PrecastBearing stated) => stated with
    {
        Material = stated.Material is PrecastSupportMaterial.NotStated
            ? new PrecastSupportMaterial.Concrete(
                StandardMaterials.Concrete.Named("C30/37"), SupportReinforcement.Reinforced, SupportCasting.CastInSitu)
            : stated.Material,
        Bedding = stated.Bedding is PrecastBedding.NotStated ? new PrecastBedding.Dry() : stated.Bedding,
    };

    /// <summary>Fills every optional input the section does not hold: fire exposure on three sides of a
    /// section left classified but unstated, a representative slab span where a ledge line stands under
    /// span-carrying downward load (the standard slab a user designing a single inverted tee has in hand),
    /// dry bearings on a reinforced in-situ C30/37 beam, and the characteristic fifth-percentile tensile
    /// strength (0.7 times the mean) at release.</summary>
    public static AssumedMember Fill(PrecastMember member, PrecastBasis basis)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(basis);

        var assumed = ImmutableArray.CreateBuilder<Assumption>();
        var filled = member;

        // Only a classified section with no exposure is filled. Any other fire state, including a
        // stated exposure, passes through unchanged and adds no assumption.
        if (filled.Fire is PrecastFire.Classed { Exposure: null } classed)
        {
            filled = filled.WithFire(classed with { Exposure = FireExposure });
            assumed.Add(new Assumption(new AwaitedInput.FireExposure(),
                DesignCheckType.DetailingCover, "three sides"));
        }

        // Null means no ledge line gained a span, so nothing is recorded against the sag.
        if (FillSlabSpans(filled) is { } spanned)
        {
            filled = spanned;
            assumed.Add(new Assumption(new AwaitedInput.SlabSpan(), DesignCheckType.MemberSag,
                PrecastElementCopy.AssumedSlabSpan(SlabSpan_m)));
        }

        var bearings = member.FinalBearings;
        var assumedBearings = new PrecastFinalBearings { Left = Bearing(bearings.Left), Right = Bearing(bearings.Right) };

        // Bearing returns an equal record when both sides state material and bedding, so record
        // equality means nothing was assumed and no bearing note is added.
        if (assumedBearings != bearings)
        {
            filled = filled with { FinalBearings = assumedBearings };
            assumed.Add(new Assumption(new AwaitedInput.FinalBearings(), DesignCheckType.MemberBearingLength,
                "dry, on a reinforced in-situ C30/37 beam"));
        }

        // Reads the already filled member. A stated release strength, or any of the other guards,
        // gives null and leaves the member as it is.
        if (ReleaseTensileStrength(filled, basis) is { } strength)
        {
            filled = filled.WithReleaseTensileStrength(strength);
            assumed.Add(new Assumption(new AwaitedInput.ReleaseTensileStrength(), DesignCheckType.HollowCoreSpallingAtRelease,
                PrecastElementCopy.AssumedReleaseTensileStrength(strength)));
        }

        return new AssumedMember(filled, assumed.ToImmutable());
    }

    /// <summary>The characteristic fifth-percentile tensile strength at release — 0.7 times the
    /// mean — to propose. Nothing, where the user states it, no spalling judgment is on the table, or the
    /// strands are tested and a pattern graph decides.</summary>
    public static double? ReleaseTensileStrength(PrecastMember member, PrecastBasis basis)
    {
        var state = member.Section.Prestressing;

        // Any one of these conditions is enough to propose nothing. The grade test keeps the
        // grade-based mean from being worked out for an unstated grade.
        if (state.ReleaseTensileStrength_MPa is { } || !member.ChecksSpallingAtRelease ||
            member.Section.ConcreteGradeIsNotStated() ||
            StrengthAtTransferOrigin.Read(state) is StrengthAtTransferOrigin.NotStated ||
            StrandPatternStandings.TestedLayout(state) is not null)
        {
            return null;
        }

        var inputs = SectionBuildInputs.From(member.Profile(basis));
        var transfer = inputs.Prestressing.TransferBasis;

        var mean = ConcreteAtAge.After(transfer, inputs.ConcreteGrade, EC2Formulas.s_time_development(inputs.CreepShrinkage.CementClass),
            transfer.AgeAtTransfer_days, statedSource: null).Fctm(inputs.ConcreteGrade.Fctm_MPa!.Value);

        // Rounded to two decimals: a mean of 2.9 MPa gives 0.7 × 2.9 = 2.03 MPa.
        return Math.Round(CharacteristicOverMeanTensileStrength * mean!.Value.Megapascals, 2);
    }

    /// <summary>The run with its verdicts carrying the line the user proposed to leave to the code, and the
    /// report told so — nothing else changed.</summary>
    public static SectionMemberRun Stamped(SectionMemberRun run, ImmutableArray<Assumption> assumed) =>
        assumed.IsEmpty || run is not SectionMemberRun.Ran ran
            ? run
            : ran with { Result = Stamped(ran.Result, assumed) };

    private static SectionMemberResult Stamped(SectionMemberResult result, ImmutableArray<Assumption> assumed)
    {
        ImmutableArray<SectionResult<SectionStageState>> sections = result.Member.Sections.Select(section =>
        {
            var stages = PerStage.Of<StageOutcome<SectionStageState>>(stage => StampedOutcome(section.Stages[stage]));

            return section with { Stages = stages };
        }).ToImmutableArray();

        // An assumption is reported only when its check produced a row, either once per member or
        // in a solved stage. One whose check never ran is dropped.
        var marks = assumed.Where(assumption =>
                result.OncePerMember.Any(row => row.CheckType == assumption.Check) ||
                sections.Any(section => Stages.InOrder.Any(stage =>
                    section.Stages[stage] is StageOutcome<SectionStageState>.Solved solved
                    && solved.Checks.Any(row => row.CheckType == assumption.Check))))
            .ToImmutableArray();

        return result with
        {
            Member = result.Member with { Sections = sections },
            OncePerMember = [..result.OncePerMember.Select(StampedRow)],
            Assumed = marks,
        };

        StageOutcome<SectionStageState> StampedOutcome(StageOutcome<SectionStageState> outcome) =>
            outcome is not StageOutcome<SectionStageState>.Solved solved ? outcome
            : solved with { Checks = [..solved.Checks.Select(StampedRow)] };

        DesignCheckResult StampedRow(DesignCheckResult row)
        {
            // Only judged rows are stamped. Each assumption from Fill targets a different check
            // type, so at most one matches a row.
            if (row.Standing is not RowStanding.Judged ||
                assumed.FirstOrDefault(candidate => candidate.Check == row.CheckType) is not { } assumption)
            {
                return row;
            }

            // The assumption line goes before any existing note, so InputOf can still recover the
            // input from the start of the note.
            return row with
            {
                AssumptionNote = row.AssumptionNote is { Length: > 0 } note ? $"{assumption.Line} {note}" : assumption.Line,
                AssumptionLink = PrecastElementCopy.AssumedLink(assumption.Input),
            };
        }
    }

    /// <summary>The input a line of the report is stamped with — by the prefix of the line, so a check of
    /// the same kind (a class with and one without an exposure) earns its own input.</summary>
    public static AwaitedInput? InputOf(string note) => Defaulted.FirstOrDefault(input =>
        note.StartsWith(PrecastElementCopy.AssumedLine(input, ""), StringComparison.Ordinal));

    /// <summary>
    /// Order matters: InputOf takes the first entry whose bare line begins the note.
    /// </summary>
    private static readonly ImmutableArray<AwaitedInput> Defaulted =
    [
        new AwaitedInput.FireExposure(), new AwaitedInput.SlabSpan(),
        new AwaitedInput.FinalBearings(), new AwaitedInput.ReleaseTensileStrength(),
    ];

    /// <summary>Where a ledge line stands under span-carrying downward load — a slab laid either way, or
    /// an advised facade in load combination C2a — the representative slab each spanning side is carrying,
    /// where it is not stated. Two inversions with no slab of their own are the user's own diagram of an
    /// inverted tee; they neither need it nor get one.</summary>
    private static PrecastMember? FillSlabSpans(PrecastMember member)
    {
        var any = false;

        var loads = member.Loads.Select(load =>
        {
            if (load.Shape is not PrecastLoadShape.LedgeLine line)
            {
                return load;
            }

            // A stated span is kept. An unstated side gets 18 m only under positive downward load,
            // so a side with 12 kN/m becomes 18 m and a side with 0 stays null.
            var left = line.LeftSlabSpan_m ?? (line.LeftDownward_kNPerM > 0 ? SlabSpan_m : null);
            var right = line.RightSlabSpan_m ?? (line.RightDownward_kNPerM > 0 ? SlabSpan_m : null);

            // An unchanged line keeps its load as is and never marks the member as filled.
            if (left == line.LeftSlabSpan_m && right == line.RightSlabSpan_m)
            {
                return load;
            }

            any = true;

            return load with { Shape = line with { LeftSlabSpan_m = left, RightSlabSpan_m = right } };
        }).ToImmutableList();

        // Null tells Fill that no span was assumed.
        return any ? member with { Loads = loads } : null;
    }
}
