/*
 * Works out the prestressed minimum crack-control reinforcement for each quasi-permanent case,
 * keeping the working state in one scope object per thread. The static properties below read and
 * write that thread's scope, so the rest of the engine can use them like plain static fields. For
 * each cracking state, AtReading finds the tensile zone, measures its area and the part of it cast
 * in any topping, then collects the bonded tendons and bars in that zone. It hands these to the
 * calculator builder that matches the case. Before returning, it notes tendons lying outside the
 * zone, results that credit no bonded tendon, and the running highest utilization in the same
 * scope.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using NetTopologySuite.Operation.Union;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    // The §7.3.2 prestressed ranking's state: one per thread, replaced on every call of
    // CalculatePrestressedMinReinforcementCrackControl.
    [ThreadStatic] private static PrestressedMinimumScope? _minimumCase;

    /// <summary>
    /// A [ThreadStatic] field starts as null on every thread. The ??= creates each thread's scope
    /// the first time that thread reads it, so no scope is shared between threads.
    /// </summary>
    private static PrestressedMinimumScope MinimumCase => _minimumCase ??= new PrestressedMinimumScope();

    /// <summary>
    /// Each of these properties forwards to the field of the same name on the current thread's
    /// scope, so a value written here is visible only on this thread.
    /// </summary>
    private static IEurocode2NationalAnnex _nationalAnnex { get => MinimumCase.nationalAnnex; set => MinimumCase.nationalAnnex = value; }
    private static Pressure _fctEff { get => MinimumCase.fctEff; set => MinimumCase.fctEff = value; }
    private static Pressure _sigmaCtP { get => MinimumCase.sigmaCtP; set => MinimumCase.sigmaCtP = value; }
    private static SectionStaging.Composite? _staged { get => MinimumCase.staged; set => MinimumCase.staged = value!; }
    private static Pressure _toppingFctEff { get => MinimumCase.toppingFctEff; set => MinimumCase.toppingFctEff = value; }
    private static Pressure _toppingSigmaCtP { get => MinimumCase.toppingSigmaCtP; set => MinimumCase.toppingSigmaCtP = value; }
    private static double _fyk_MPa { get => MinimumCase.fyk_MPa; set => MinimumCase.fyk_MPa = value; }
    private static double _h_mm { get => MinimumCase.h_mm; set => MinimumCase.h_mm = value; }
    private static double _Ac_mm2 { get => MinimumCase.Ac_mm2; set => MinimumCase.Ac_mm2 = value; }
    private static SlsMinReinforcementCrackControlCalculator.SizeFactorDepth _kDepth { get => MinimumCase.kDepth; set => MinimumCase.kDepth = value; }
    private static bool _preTensioned { get => MinimumCase.preTensioned; set => MinimumCase.preTensioned = value; }
    private static SlsMinReinforcementCrackControlCalculator.LowerCharacteristicPrestress _prestress { get => MinimumCase.prestress; set => MinimumCase.prestress = value; }
    private static double _rInf { get => MinimumCase.rInf; set => MinimumCase.rInf = value; }
    private static Pressure _proofStress { get => MinimumCase.proofStress; set => MinimumCase.proofStress = value; }
    private static double _xi { get => MinimumCase.xi; set => MinimumCase.xi = value; }
    private static CrackControlDivision _division { get => MinimumCase.division; set => MinimumCase.division = value; }
    private static PerMetreUnits _units { get => MinimumCase.units; set => MinimumCase.units = value; }
    private static bool _anyCaseOwesTheMinimum { get => MinimumCase.anyCaseOwesTheMinimum; set => MinimumCase.anyCaseOwesTheMinimum = value; }
    private static List<string> _dividedToppingCaseNames { get => MinimumCase.dividedToppingCaseNames; set => MinimumCase.dividedToppingCaseNames = value; }
    private static HashSet<SlsMinReinforcementCrackControlResult> _overTheBars { get => MinimumCase.overTheBars; set => MinimumCase.overTheBars = value; }
    private static Dictionary<SlsMinReinforcementCrackControlResult, TendonsOutsideBand> _outsideTheZone { get => MinimumCase.outsideTheZone; set => MinimumCase.outsideTheZone = value; }
    private static double _highestUtilization { get => MinimumCase.highestUtilization; set => MinimumCase.highestUtilization = value; }
    private static DesignCheckResult _row { get => MinimumCase.row; set => MinimumCase.row = value; }

    // One quasi-permanent case under the ranking's state: null when it owes no minimum.
    private static SlsMinReinforcementCrackControlResult? EvaluateCase(IDesignCase lc)
        => MinimumCase.Evaluate(lc, DesignActions.For(lc.Forces, MinimumCase.basis.Project.MemberType));

    // A failing case outranks a passing one; among either, the larger A_s,min governs.
    private static (bool Fails, double AsMin_mm2) OrderCrackControlFlag(SlsMinReinforcementCrackControlResult result)
        => (!result.IsPassing, result.As_min.Value.SquareMillimeters);

    private sealed partial class PrestressedMinimumScope
    {
        // The minimum owed at the cracking state read: the tensile zone of that state, its bonded tendons and bars.
        internal SlsMinReinforcementCrackControlResult? AtReading(IDesignCase lc, PrestressedCrackingState state, Force N, Torque My,
            SlsMinReinforcementCrackControlCalculator.CrackingReading reading)
        {
            // The frame is resolved from the cracking state's own axial force and both moments,
            // not from the case's N and My parameters. The crack spacing passed in uses the
            // floored effective-ratio rule.
            var frame = TensileZoneFrame.Resolve(section, state.N, state.M_x, state.M_y, CrackSpacing(basis, RhoPEffRule.Floored));
            IReadOnlyList<CPGeom> zone = frame.TensileZone();
            // Act is the area of the section that falls inside the frame's extent, which is
            // measured against the gross area Ac_mm2.
            double act_mm2 = TensileZoneGeometry.Act(section, frame.Extent(Area.FromSquareMillimeters(Ac_mm2))).SquareMillimeters;
            // The part of the tensile zone cast in the topping, which cracks at the topping's own stress.
            double inTopping_mm2 = staged is null ? 0.0 : InTheTopping(zone, staged.Topped.Topping);
            // When a crack-control division is set and part of the zone is in the topping, this
            // method does not evaluate the case. It records the case name and returns null.
            if (inTopping_mm2 > 0.0 && division is not null)
            {
                dividedToppingCaseNames.Add(lc.Name);
                return null;
            }

            IReadOnlyList<StrandStress> bonded = state.BondedStrandStresses;
            // readInTheStagedState is true exactly when a staged composite is present.
            var tendons = TendonsAtCracking(section, frame.TendonsInTensileZone(bonded), state.StressInTheCrackOf, zone,
                xi, preTensioned, readInTheStagedState: staged is not null, rInf, proofStress);
            var bars = BarsInTheZone(frame.Partition.Bars.Select(bar => bar.Area));
            var side = new SlsMinReinforcementCrackControlCalculator.TensileZoneSide(
                (frame.H - frame.X).Millimeters, frame.MeanTensionZoneWidth()?.Millimeters, frame.TensionFaceIsTop)
            {
                Tilt_deg = frame.Na?.Theta.Degrees ?? 0.0,
                // With no applied My, a tilt of the zero-stress line comes from the off-centre strands.
                TiltedByThePrestress = My == Torque.Zero,
                BarsOutside = BarSizes(BarsAtTheZonesLevelOutsideIt(section, frame).Select(bar => bar.Area)),
            };

            // The builder is chosen by two tests in turn: whether the zone reaches the topping,
            // then the reading kind together with whether any flange part is in tension.
            SlsMinReinforcementCrackControlResult result;
            if (inTopping_mm2 > 0.0)
            {
                // This branch takes neither the side nor the reading kind into account. It splits
                // Act by where the concrete was cast. For example, with Act of 50000 mm² and 12000
                // mm² of it in the topping, 38000 mm² cracks at fctEff and 12000 mm² at
                // toppingFctEff.
                result = SlsMinReinforcementCrackControlCalculator.BuildPrestressedBendingOverSlabAndTopping(nationalAnnex, reading,
                    new SlsMinReinforcementCrackControlCalculator.ConcreteInTension(act_mm2 - inTopping_mm2, fctEff.Megapascals),
                    new SlsMinReinforcementCrackControlCalculator.ConcreteInTension(inTopping_mm2, toppingFctEff.Megapascals),
                    Ac_mm2, kDepth, fyk_MPa, h_mm, N.Kilonewtons, prestress, tendons, bars, units);
            }
            else
            {
                // With no division there are no parts, so flanges is false and one of the
                // whole-face builders is used.
                ImmutableArray<CrackControlPart> parts = division?.PartsInTension(frame) ?? ImmutableArray<CrackControlPart>.Empty;
                bool flanges = parts.Any(part => part.Form is CrackControlKcForm.Flange);
                // An UnderTheCase reading gets the under-the-case builders. Every other reading
                // kind gets the bending builders, which also take the case's axial force N.
                result = reading switch
                {
                    SlsMinReinforcementCrackControlCalculator.CrackingReading.UnderTheCase underTheCase => flanges
                        ? SlsMinReinforcementCrackControlCalculator.BuildPrestressedPartsUnderTheCase(nationalAnnex, underTheCase, parts,
                            fctEff.Megapascals, fyk_MPa, prestress, tendons, bars, units, side)
                        : SlsMinReinforcementCrackControlCalculator.BuildPrestressedFaceUnderTheCase(nationalAnnex, underTheCase, act_mm2,
                            Ac_mm2, kDepth, fctEff.Megapascals, fyk_MPa, prestress, tendons, bars, units, side),
                    _ => flanges
                        ? SlsMinReinforcementCrackControlCalculator.BuildPrestressedBendingParts(nationalAnnex, parts, Ac_mm2,
                            fctEff.Megapascals, fyk_MPa, N.Kilonewtons, prestress, tendons, bars, units, side)
                        : SlsMinReinforcementCrackControlCalculator.BuildPrestressedBending(nationalAnnex, act_mm2, Ac_mm2, kDepth,
                            fctEff.Megapascals, fyk_MPa, h_mm, N.Kilonewtons, prestress, tendons, bars, units, side),
                };
            }

            // Tendons lying outside the zone are recorded against the result only when
            // TendonsAtCracking credited no tendon inside it.
            if (tendons is null && frame.TendonsOutsideTensileZone(bonded) is { } outside)
                outsideTheZone[result] = outside;
            // The bars alone answer the minimum when no bonded tendon is credited.
            if (!result.CreditsBondedTendons)
                overTheBars.Add(result);
            // This is a running maximum over every reading evaluated with the same scope, so it
            // only ever grows until the scope is replaced.
            highestUtilization = Math.Max(highestUtilization, result.UtilizationRatio);
            return result;
        }

        private static double InTheTopping(IReadOnlyList<CPGeom> zone, ImmutableArray<CPGeom> topping)
        {
            // A default array would throw when it is enumerated. An empty topping means nothing
            // can lie in it, so both cases give zero here.
            if (topping.IsDefaultOrEmpty) return 0.0;
            // The topping pieces are merged first so that an overlap between two of them is
            // counted only once in the intersection below.
            var cast = UnaryUnionOp.Union(topping.Select(piece => piece.Polygon).ToList());
            // The polygon areas are taken in square metres and converted to mm². For example, an
            // intersection of 0.012 m² gives 12000 mm².
            return Area.FromSquareMeters(zone.Sum(piece => piece.Polygon.Intersection(cast).Area)).SquareMillimeters;
        }
    }
}
