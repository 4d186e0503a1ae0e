/*
 * Picks the governing bending case on recomputed design values, reads how capped prestress strand
 * anchorage behaves under ultimate actions, and supplies the note text and small predicates the
 * bending check uses. GoverningOnExactValues recomputes scanned cases through a caller-supplied
 * delegate, from the highest scanned ratio down, until the scan can no longer beat the best
 * recomputed utilization. ReadAnchorage compares the peak uncracked concrete tension with a gate
 * strength and returns a developed, uncracked or cracked reading. ScanOf uses a cracked reading to
 * cap an on-surface scan.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Linq;
using System.Runtime.CompilerServices;
using UnitsNet;
using ConcreteAnalysisSection = ZalroNo.Section.Analysis.ConcreteSection;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Re-ranks the scanned cases on their recomputed design utilization, walking them from the highest
    /// scanned ratio down and stopping once a scanned ratio falls below the best recomputed one.
    /// </summary>
    private static (IDesignCase Case, BendingScanReading Scan, BendingDesignResult Design) GoverningOnExactValues(
        CheckContext<SectionCheckInput, IDesignCase> ctx,
        IReadOnlyList<IDesignCase> cases,
        IReadOnlyDictionary<Guid, BendingScanReading> scanned,
        Func<IDesignCase, BendingDesignResult> recompute)
    {
        // Cases without a scan reading, or with a ratio of zero or less, are dropped before
        // sorting. Example: ratios 1.4, 0.9 and 0 leave only the first two, in that order.
        var ordered = cases
            .Where(lc => scanned.TryGetValue(lc.Id, out var reading) && reading.UtilizationRatio > 0d)
            .OrderByDescending(lc => scanned[lc.Id].UtilizationRatio);

        (IDesignCase Case, BendingScanReading Scan, BendingDesignResult Design, double Utilization)? best = null;
        foreach (var lc in ordered)
        {
            var scan = scanned[lc.Id];
            // Scanned ratios fall from here on, so once one is below the best recomputed
            // utilization the loop stops and the remaining cases are never recomputed. Example:
            // best recomputed 1.1 and next scan 0.9 ends the walk.
            if (best is { } current && scan.UtilizationRatio < current.Utilization)
            {
                break;
            }

            var unbounded = double.IsPositiveInfinity(scan.UtilizationRatio);
            var design = recompute(lc);
            // An invalid recompute keeps the scanned ratio as its ranking value, which can be
            // positive infinity.
            var utilization = design.IsValid ? design.UtilizationRatio : scan.UtilizationRatio;
            // An infinite scanned ratio is replaced in the stored ranking by the valid recomputed
            // value, so later ranking sees a finite number.
            if (unbounded && design.IsValid)
            {
                ctx.Rich.SetRankingUtilization(ctx.Type, lc.Id, utilization);
            }

            // Strict greater-than keeps the earlier, higher-scanned case when two recomputed
            // utilizations tie.
            if (best is null || utilization > best.Value.Utilization)
            {
                best = (lc, scan, design, utilization);
            }
        }

        // Best stays null only when no case survived the filter, since the first case walked
        // always sets it.
        var governing = best
            ?? throw new InvalidOperationException("the ranking picked a case above zero that no recompute reached; invariant violated.");
        return (governing.Case, governing.Scan, governing.Design);
    }

    private static string? CompressionMemberAssumption(
        SectionCheckInput basis,
        UlsDesignActions actions,
        MinimumEccentricityMode mode,
        bool floorGoverns,
        bool measuredAgainstAxialResistance)
    {
        // No note is written when the minimum eccentricity floor does not act on the axial force.
        if (!MinimumEccentricityFloor.ActsOn(actions.N))
        {
            return null;
        }

        var clause = basis.DesignCode.Version.SecondOrderEffectsClause;
        // NotApplied has its own text; other defined modes use the axial-resistance text only when
        // the floor governs and is measured against axial resistance, and any undefined value
        // throws.
        return mode switch
        {
            MinimumEccentricityMode.NotApplied => BendingCheckCopy.AssumedMinimumEccentricityNotApplied(clause),
            _ when Enum.IsDefined(mode) => floorGoverns && measuredAgainstAxialResistance
                ? BendingCheckCopy.AssumedMinimumEccentricityGovernsAgainstAxialResistance(clause)
                : BendingCheckCopy.AssumedMinimumEccentricityApplied(clause, floorGoverns),
            _ => throw new SwitchExpressionException(mode),
        };
    }

    private static string? SlabAloneNote(IToppedSlab? topping)
    {
        if (topping is not null)
        {
            return "The slab alone is not checked in bending under the loads it carries before the topping acts (condition I).";
        }

        return null;
    }

    private static Expr? PureBendingResistance(BendingDesignResult capped)
    {
        if (capped.Regime != BendingRegime.PureBending)
        {
            return null;
        }

        // Returns the resistance about the axis with the larger absolute design moment; equal
        // moments pick the x axis.
        return (Math.Abs(capped.Mx_Ed.KilonewtonMeters) >= Math.Abs(capped.My_Ed.KilonewtonMeters)
            ? capped.Mx_Rd
            : capped.My_Rd).Expr;
    }

    internal static ForceRegimeBasis RegimeBasis(SectionCheckInput basis)
        => ForceRegimeBasis.OverArea(basis.DesignCode, basis.ConcreteGrade, basis.Project.GrossArea_mm2);

    private static bool HasNoAxialOrMomentDemand(IDesignCase lc)
        => ForceRegime.IsNoDemand(lc.Forces.N_kN)
            && ForceRegime.IsNoDemand(lc.Forces.Mx_kNm)
            && ForceRegime.IsNoDemand(lc.Forces.My_kNm);

    private static IBendingScan? ScanOf(
        BendingRanking ranking,
        AnchorageReading reading,
        ConcreteAnalysisSection resisting,
        CancellationToken ct)
    {
        // A cracked anchorage reading swaps the on-surface run for a run capped by that reading,
        // while exact solves ignore the anchorage reading.
        return ranking switch
        {
            BendingRanking.OnSurface onSurface => reading is AnchorageReading.Cracked cracked
                ? onSurface.Capped(cracked.Capped)
                : onSurface.Run,
            BendingRanking.ExactSolves => new ExactScan(resisting, ct),
            _ => throw new SwitchExpressionException(ranking),
        };
    }

    private static string? JoinNotes(string? first, string? second)
    {
        // Empty and null notes count as absent; two present notes are joined by one space, and two
        // absent ones give null.
        if (string.IsNullOrEmpty(first))
        {
            return string.IsNullOrEmpty(second) ? null : second;
        }

        return string.IsNullOrEmpty(second) ? first : first + " " + second;
    }

    internal static AnchorageReading ReadAnchorage(SectionCheckInput basis, ConcreteAnalysisSection section, UlsDesignActions actions)
        => ReadAnchorage(basis, section, actions, new Lazy<Expr>(() => AnchorageGateStrength(section)));

    internal static AnchorageReading ReadAnchorage(
        SectionCheckInput basis,
        ConcreteAnalysisSection section,
        UlsDesignActions actions,
        Lazy<Expr> gateStrength,
        Func<UlsDesignActions, double>? cappedUtilization = null)
    {
        // Only a prestress with a capped strand anchorage is read further; everything else is
        // taken as fully developed.
        if (basis.Prestress is not { Anchorage: StrandAnchorage.Capped capped } prestress)
        {
            return new AnchorageReading.Developed(section, actions);
        }

        var peak = AnchoragePeakTension_MPa(prestress, actions);
        var gate = gateStrength.Value;
        // A peak at or below the gate keeps the section uncracked; the cracking arm is computed
        // only when a utilization delegate is given and the peak is positive.
        if (peak <= gate.Evaluate())
        {
            return new AnchorageReading.Uncracked(section, actions, new AnchorageGate(prestress, peak, gate, false))
            {
                Arm = cappedUtilization is null || peak <= 0d
                    ? null
                    : CrackingArmOf(basis, prestress, actions, gate.Evaluate(), cappedUtilization),
            };
        }

        var crackedGate = new AnchorageGate(prestress, peak, gate, true);
        // Past the gate the actions carry a tensile shift worked out per arm from
        // TensileShiftLength.
        return new AnchorageReading.Cracked(
            capped,
            actions.WithTensileShift(arm => TensileShiftLength(basis, arm)),
            crackedGate);
    }

    internal static double AnchoragePeakTension_MPa(SectionPrestress prestress, UlsDesignActions actions)
        => AnchoragePeakTension_MPa(prestress.UlsSlabSection, actions);

    private static double AnchoragePeakTension_MPa(ConcreteAnalysisSection section, UlsDesignActions actions)
    {
        double Peak(Force n, Torque mx, Torque my)
        {
            // Prestressed sections use their own peak stress method; other sections take the
            // maximum of the uncracked stress field.
            if (section is PrestressedSection prestressed)
            {
                return prestressed.PeakUncrackedConcreteStress(n, mx, my, 1d).Megapascals;
            }

            var (_, stress) = section.CalculateUncrackedStress(n, mx, my).ConcreteStressField.GetMaxStress();
            return stress.Megapascals;
        }

        // Without alternates the peak comes from the primary N, Mx and My alone.
        if (actions.Alternates.IsEmpty)
        {
            return Peak(actions.N, actions.Mx, actions.My);
        }

        double? peak = null;
        // With alternates the peak is the largest value over all arms, with the first maximum kept
        // on ties.
        foreach (var arm in actions.Arms)
        {
            var value = Peak(arm.N, arm.Mx, arm.My);
            if (peak is null || value.CompareTo(peak.Value) > 0)
            {
                peak = value;
            }
        }

        return peak!.Value;
    }
}
