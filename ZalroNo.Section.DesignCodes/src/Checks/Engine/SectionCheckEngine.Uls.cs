/*
 * Runs the ULS bending check (EC2 6.1) and the ULS shear check (EC2 6.2), each returning one
 * governing row or a missing-input or nothing-to-check result. Both first require ULS cases and
 * then a section, report a missing one as missing input, and return early when no case carries the
 * relevant demand. Bending either ranks cases on exact solves and designs only the winner, or
 * scans every case's anchorage reading and passes the scanned results to GoverningOnExactValues.
 * Shear designs each loaded direction per case, ranks on the worse direction, and caches the
 * results so the biaxial step and the row reuse them. Both methods write extra results into the
 * shared RichResultsBuilder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// EC2 6.1: bending with axial force. Each ULS case is read at the strand anchorage, ranked on the bending
    /// scan the ranking names, and the governing case designed exactly.
    /// </summary>
    internal static DesignCheckResult CalculateBendingCheck(SectionCheckInput basis, RichResultsBuilder rich, BendingRanking ranking, CancellationToken ct)
    {
        var project = basis.Project;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsBending);
        var cases = ctx.ResistanceCases();
        // Missing ULS cases are reported before a missing section.
        if (cases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);
        var section = basis.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));
        // This runs only after the empty check above, because All is true on an empty list and
        // would misreport no cases as zero demand.
        if (cases.All(HasNoAxialOrMomentDemand))
            return ctx.NothingToCheck("Axial force and bending moments are zero in every ULS combination.");

        // Groups the inputs that Read, Topped and Design share; topping and prestress losses stay
        // null without prestress, and cappedAnchorage is null unless the anchorage is a Capped
        // one.
        var anchored = new AnchoredBendingScope
        {
            topping = basis.Prestress?.Topping,
            section = section,
            cappedAnchorage = basis.Prestress?.Anchorage as StrandAnchorage.Capped,
            ct = ct,
            loadPath = project.UlsLoadPath,
            options = new BendingCalculationOptions
            {
                Units = PerMetreUnits.For(project.IsSlab),
                LoadPath = project.UlsLoadPath,
                Version = basis.DesignCode.Version,
                AxisLetters = basis.AxisLetters,
                BarsInTheLinksBend = project.BarsInTheLinksBend,
                PrestressLosses = basis.Prestress is { } prestress ? FinalPrestressLosses.Of(prestress.TendonLosses) : null,
            },
            ulsActions = basis.UlsActionsFor(section),
            basis = basis,
        };
        // Set after the initializer because it binds to the scope's own method; the Lazy defers
        // GateStrength until first use and then reuses the value.
        anchored.gateStrength = new Lazy<Expr>(anchored.GateStrength);

        IDesignCase governingCase;
        BendingDesignResult design;
        // Only ExactSolves takes the direct path; every other ranking goes through a surface scan
        // followed by exact rechecks.
        switch (ranking)
        {
            case BendingRanking.ExactSolves:
            {
                // Exact solves rank on the section's own failure states; the governing case is designed once.
                var baseScan = new ExactScan(anchored.Topped(section), ct);
                var utilization = new BendingUtilizationScope
                {
                    baseScan = baseScan,
                    baseCoupled = anchored.Topped(section).HasCoupledBendingAxes,
                    f_ctk_MPa = basis.ConcreteGrade.Fctk005_MPa.Value,
                    anchored = anchored,
                };
                // A null result means no case was ranked, which ends the check below.
                var ranked = CheckRunner<SectionCheckInput, IDesignCase>.RankCarrying(ctx, cases, utilization.Utilization,
                    GoverningPick.FirstEvaluated, ct);
                if (ranked is not { } pick)
                    return ctx.NothingToCheck("No ULS combination loads the section in bending.");
                governingCase = pick.Case;
                // The ranking keeps only the pick, so the governing case is read and designed
                // again here.
                design = anchored.Design(anchored.Read(governingCase));
                break;
            }
            default:
            {
                // Surface scans rank the cases; the highest are recomputed exactly until none can overtake.
                var scope = new BendingScanScope
                {
                    readings = new Dictionary<Guid, AnchorageReading>(),
                    scans = new Dictionary<Guid, IBendingScan>(),
                    floorSenses = ImmutableDictionary.CreateBuilder<Guid, MinimumMomentSense>(),
                    scanned = new Dictionary<Guid, BendingScanReading>(),
                    anchored = anchored,
                };
                // Every case is read and scanned before ranking, keyed by case Id, so two cases
                // sharing an Id keep only the later entry.
                foreach (var lc in cases)
                {
                    var reading = anchored.Read(lc);
                    scope.readings[lc.Id] = reading;
                    // The scan uses the reading's section with topping, not the input section, so
                    // it follows whatever section the anchorage reading returns.
                    scope.scans[lc.Id] = ScanOf(ranking, reading, anchored.Topped(reading.Section), ct)!;
                }
                if (CheckRunner<SectionCheckInput, IDesignCase>.Rank<BendingScanReading>(ctx, cases, scope.Scan,
                        GoverningPick.FirstEvaluated, ct) is null)
                    return ctx.NothingToCheck("No ULS combination loads the section in bending.");
                // Floor senses are merged only after a successful ranking; SetItems replaces any
                // entry already stored under the same Id.
                rich.BendingFloorSenses = rich.BendingFloorSenses.SetItems(scope.floorSenses);
                (governingCase, _, design) = GoverningOnExactValues(ctx, cases, scope.scanned, scope.Design);
                break;
            }
        }

        // A governing case in which the design finds no force and no moment leaves nothing to check.
        if (design.CalculationNotes == MomentCapacityMethodCopy.NothingToCheck)
            return ctx.NothingToCheck("No ULS combination loads the section in bending.");
        // The governing case's actions feed the compression-member note, which also reports
        // whether the eccentricity floor governed.
        var actions = anchored.ulsActions.Of(governingCase);
        var notes = JoinNotes(
            CompressionMemberAssumption(basis, actions, project.MinimumEccentricity,
                floorGoverns: design.EccentricityFloor is not null, design.IsMeasuredAgainstAxialResistance),
            SlabAloneNote(basis.Prestress?.Topping));
        // A design that resolved no failure state reads as unbounded, with the resolver's reason.
        var row = design.IsValid
            ? RowUtilization.Of(design.UtilizationRatio, new UnboundedCause.InItsDeficitShape())
            : new RowUtilization.Unbounded(new UnboundedCause.Stated(design.NumericalCapacityReason ?? design.CalculationNotes ?? "", null));
        // The design's minimum-eccentricity note is placed ahead of the other notes.
        return ctx.Row(row, governingCase.Name, governingCase.Id, design, JoinNotes(design.MinimumEccentricityNote, notes));
    }

    /// <summary>
    /// EC2 6.2: shear in each direction the case carries, the links counted where provided; the case ranks by its
    /// more utilised direction.
    /// </summary>
    private static DesignCheckResult EvaluateShearCheck(SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct)
    {
        var project = input.Project;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(input, rich, DesignCheckType.UlsShear);
        var ulsLoadCases = ctx.ResistanceCases();
        if (ulsLoadCases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);
        var section = input.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        // Actions are looked up again on each call; this happens in the pre-check, the ranking and
        // twice in the row.
        UlsDesignActions ActionsOf(IDesignCase lc) => input.UlsActionsOf(lc, section);
        // The check proceeds when at least one case carries shear in either direction.
        if (!ulsLoadCases.Any(lc => ActionsOf(lc).CarriesShear()))
            return ctx.NothingToCheck("Shear is zero in every ULS combination.");

        var gates = ShearGatesFor(input);
        // Records cases whose lever arm fails to converge, so the row can report them even when
        // nothing ranks.
        var levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
        // Caches each ranked case's demands and per-direction results, so the biaxial search and
        // the row do not run the shear design again.
        var read = new Dictionary<Guid, (ShearDemands Demands, (ShearDesignResult Result, bool Collapsed)? Vy, (ShearDesignResult Result, bool Collapsed)? Vx)>();

        (ShearDesignResult Result, bool Collapsed)? Direction(UlsDesignActions actions, ShearDemands demands, ShearAxis axis)
        {
            // A direction without shear is not checked.
            if (!actions.CarriesShear(axis))
                return null;
            var geometry = gates.ShearGeometry(axis, gates.ResistancePartition(actions, axis));
            // The options for this axis are copied with that axis's provided stirrups, so links
            // only count in the direction they are given for.
            var result = input.DesignCode.CheckShearDesign(section, (Force)demands.For(axis), geometry,
                gates.ShearOptions(axis).For(actions) with { ProvidedStirrups = StirrupsFor(input, axis) });
            // The flag is kept with the result and passed to the row disclosure as the governing
            // direction's Collapsed value.
            return (result, CarriesShearOnCollapsedWeb((Force)demands.For(axis), geometry));
        }

        // A direction that was not checked counts as zero resistance.
        static Force Resistance((ShearDesignResult Result, bool Collapsed)? direction) =>
            direction?.Result.Capacity.EffectiveCapacity ?? Force.Zero;

        // Returning null leaves a case unranked: either it carries no shear, or its lever arm was
        // withheld, and in both cases nothing is cached for it.
        var ranked = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, ulsLoadCases, lc =>
        {
            var actions = ActionsOf(lc);
            if (!actions.CarriesShear())
                return null;
            // A lever arm that does not converge withholds the case.
            if (levers.Withholds(lc, gates.LeverArm(actions, ct)))
                return null;
            var demands = gates.Demands(actions);
            var vy = Direction(actions, demands, ShearAxis.Vy);
            var vx = Direction(actions, demands, ShearAxis.Vx);
            read[lc.Id] = (demands, vy, vx);
            // Only the ratio ranks the case; the governing axis is computed again when the row is
            // built.
            return CalculateShearUtilizationPerAxis(demands, Resistance(vy), Resistance(vx)).Item1;
        }, GoverningPick.FirstEvaluated, ct);

        // If any case was withheld, the check still reaches the lever tally's row rather than
        // reporting zero shear.
        if (ranked is null && !levers.HasWithheld)
            return ctx.NothingToCheck("Shear is zero in every ULS combination.");

        // Cases that pass each direction alone are weighed on the sum of their squared utilizations.
        rich.BiaxialShear = FindBiaxialShearInteraction(ulsLoadCases.Where(lc => read.ContainsKey(lc.Id)),
            lc => read[lc.Id].Demands, lc => (Resistance(read[lc.Id].Vy), Resistance(read[lc.Id].Vx)));

        return levers.Row(ctx, ranked, lc =>
        {
            var (demands, vy, vx) = read[lc.Id];
            var (ratio, axis) = CalculateShearUtilizationPerAxis(demands, Resistance(vy), Resistance(vx));
            // The direction named by the governing axis is used, and if that one was not checked,
            // whichever direction was checked; for example, an axis of Vy with vy null falls back
            // to vx.
            var governing = (axis == ShearAxis.Vy ? vy : vx) ?? (vy ?? vx)!.Value;
            // The row's calculation steps read the governing direction; the links page, its lever.
            rich.GoverningShearAxis = axis;
            // The lever uses the resistance partition of the governing axis, matching the
            // partition used in that direction's geometry.
            rich.GoverningShearLever = new GoverningShearLever.Truss(gates.ResistancePartition(ActionsOf(lc), axis));
            var utilization = RowUtilization.Of(ratio, new UnboundedCause.InItsDeficitShape());
            // The disclosure is built with staged set to false and takes the governing direction's
            // Collapsed flag and result.
            var (invalidGeometry, detail) = ShearRowDisclosure(utilization, governing.Collapsed, governing.Result, lc,
                ActionsOf(lc).N, demands, project, ulsLoadCases, ActionsOf, staged: false);
            return new LeverRow(utilization, governing.Result, detail, invalidGeometry, null);
        }, null);
    }
}
