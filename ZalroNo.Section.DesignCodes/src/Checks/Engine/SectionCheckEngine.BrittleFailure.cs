/*
 * Finds, for one design case, the tendon-area share k at which the frequent accidental forces
 * bring the section to f_ctm. It then builds or reuses a section whose tendon area is reduced by
 * k, and chooses how that reduced section's moment resistance is reported. The design moment,
 * share, bonded tendon area and resistance go to the calculator's check. The caller passes one
 * reduced-section dictionary to every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// EN 1992-2 §6.1(109) method E for one case: the share k of the tendon area at which the frequent
    /// combination takes the section to f_ctm, and the moment the section resists with k·A_p.
    /// </summary>
    private static class PrestressBrittleFailure
    {
        public static BrittleFailureResult Calculate(SectionPrestress prestress, PrestressedSection section,
            IForceComponents forces, AccidentalForces accidental, CalcValue<Pressure> f_ctm, AccidentalPartialFactors factors,
            Dictionary<double, PrestressedSection> reducedSections, SectionStaging.Composite? staged, CancellationToken ct,
            PerMetreUnits units)
        {
            var frequent = accidental.Forces;
            var N = Force.FromKilonewtons(frequent.N_kN);
            var Mx = Torque.FromKilonewtonMeters(frequent.Mx_kNm);
            var My = Torque.FromKilonewtonMeters(frequent.My_kNm);
            // On a staged section the share is read on the composite section the topping forms.
            var reading = staged is null ? section : staged.Topped.Composite;
            var share = EC2BrittleFailureCalculator.TendonAreaShare(
                reading.ShareOfPrestressAtTensileStrength(N, Mx, My, (Pressure)f_ctm), f_ctm);
            double k = share.Evaluate();
            // Reduced sections are keyed by the exact double k, so cases with the same share reuse
            // one section. A staged section is reduced as a composite; otherwise the slab alone is
            // reduced.
            if (!reducedSections.TryGetValue(k, out var reduced))
                reducedSections[k] = reduced = staged is null
                    ? prestress.ReducedTendonArea.SlabAlone(k, ct)
                    : prestress.ReducedTendonArea.Composite(k, ct);

            // Only bonded strands count toward the tendon area.
            var tendonArea = Area.FromSquareMillimeters(section.BondedStrandGeometries.Sum(strand => strand.Area.SquareMillimeters));
            // The test order matters. Unbonded strands with no bonded area and no lumped
            // reinforcement are reported first. Next, k ≤ 0 with no lumped reinforcement means no
            // bonded steel. Only the remaining cases solve the reduced section.
            ReducedMomentResistance resistance = tendonArea <= Area.Zero && section.UnbondedStrandGeometries.Count > 0
                    && section.LumpedReinforcementGeometries.Count == 0
                ? new ReducedMomentResistance.OnlyUnbondedTendons()
                : k <= 0 && section.LumpedReinforcementGeometries.Count == 0
                    ? new ReducedMomentResistance.NoBondedSteel()
                    : new ReducedMomentResistance.Solve(ReducedResistance(reduced, N, Mx, My), staged is not null);
            // The case's design Mx is checked, not the frequent-combination moment.
            return EC2BrittleFailureCalculator.Check(Torque.FromKilonewtonMeters(forces.Mx_kNm), share, tendonArea,
                resistance, factors, units);
        }
    }
}
