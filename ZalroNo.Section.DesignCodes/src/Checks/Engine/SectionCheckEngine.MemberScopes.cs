/*
 * Nested per-case scopes inside SectionCheckEngine that each turn one design case into a result
 * row, or into null when the case is skipped or withheld. Each scope has a parameterless
 * constructor and public fields that the caller fills before calling it. MemberShearScope picks
 * how the longitudinal tension chord is checked under shear and torsion, and reports each case
 * through `levers` and several id sets. EndAnchorageScope and BearingLengthScope pair a numeric
 * Ratio with a symbolic Derivation of the same check, and Derivation is meant for cases where
 * Ratio succeeds. MinReinforcementScope and PrestressedMinimumScope build minimum crack-control
 * reinforcement results and add skipped case names to shared lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using UnitsNet;
using ZalroNo.DesignCodes;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class MemberShearScope
    {
        /// <summary>
        /// Runs a fixed chain of gates: torsion, then lever arm, then origin, equilibrium, chord
        /// path, tension-face steel, then the shear design. Each gate can end the case with null,
        /// and some of them first withhold it through `levers`. A case that gets through returns a
        /// chord adequacy result, which is recorded in `levers` with its utilization before it is
        /// returned.
        /// </summary>
        internal IPopupDesignResult Evaluate(IDesignCase lc)
        {
            UlsDesignActions ulsDesignActions = UlsDemand(lc);
            // Torsion capacity is worked out only for cases listed in torqueCaseIds. For any other
            // case the outcome is null, so `torque` below also stays null.
            TorsionCapacityOutcome torsionCapacityOutcome = torqueCaseIds.Contains(lc.Id) ? gates.TorsionOutcome(ulsDesignActions) : null;
            // When the axial stress is not below fcd, the torsion check cannot proceed, so the
            // case is withheld with that reason and nothing else is evaluated.
            if (torsionCapacityOutcome is TorsionCapacityOutcome.AxialStressNotBelowFcd axialStressNotBelowFcd)
            {
                levers.Withhold(lc, TorsionCheckCopy.AxialStressNotBelowFcd(axialStressNotBelowFcd));
                return null;
            }

            ShearLeverArm arm = gates.LeverArm(ulsDesignActions, ct);
            // `levers` decides from the lever-arm outcome whether the case is withheld, and does
            // any recording itself, so this method just returns.
            if (levers.Withholds(lc, arm))
            {
                return null;
            }

            bool isChordCappedPath = LeverArmHolds(ulsDesignActions, arm);
            // The origin function is built only when the case lies along the member, is on the
            // capped path and has a Stated torsion outcome, and LeverArmOrigin runs only then. In every other
            // case it stays null.
            Func<Length, ShearLeverArmOrigin> chordPartitionOrigin = (alongTheMember & isChordCappedPath && torsionCapacityOutcome is TorsionCapacityOutcome.Stated) ? LeverArmOrigin(ulsDesignActions, arm) : null;
            // A case along the member on the capped path whose torsion outcome is not Stated has
            // no origin function, and it ends here without a result.
            if (alongTheMember && isChordCappedPath && chordPartitionOrigin == null)
            {
                return null;
            }

            if (arm is ShearLeverArm.NoEquilibrium)
            {
                // `??=` keeps only the first case that finds no equilibrium; later cases leave
                // beyondCapacity unchanged.
                beyondCapacity ??= lc;
                return null;
            }

            // A missing tension chord off the capped path goes on only for torque cases, which are
            // then checked on torsion alone through the TorsionAlone addends.
            bool chordPathWithNoCappedPath = arm is ShearLeverArm.NoTensionChord && !isChordCappedPath;
            if (chordPathWithNoCappedPath && !torqueCaseIds.Contains(lc.Id))
            {
                return null;
            }

            ChordTorsion torque;
            // ChordTorsion pairs the design torque T with the stated capacity. Without a Stated
            // outcome the chord addends get a null torque.
            if (torsionCapacityOutcome is TorsionCapacityOutcome.Stated stated)
            {
                torque = new ChordTorsion(ulsDesignActions.T, stated.Capacity);
            }
            else
            {
                torque = null;
            }

            ShearTensilePartition chordPartition = gates.ChordPartition(ulsDesignActions, ShearAxis.Vy);
            // With no steel on the tension face, no chord can take ΔF_td. The case is withheld
            // only when it actually carries Vy shear.
            if (chordPartition.UnreinforcedTensionFace && ulsDesignActions.CarriesShear(ShearAxis.Vy))
            {
                levers.Withhold(lc, "The tension face carries no longitudinal steel, so no tension chord carries $\\Delta F_{td}$.", "Add longitudinal steel near the tension face.");
                return null;
            }

            SectionShearGeometry shearGeometry = gates.ShearGeometry(ShearAxis.Vy, chordPartition);
            // The shear check takes the base options adjusted for this case's actions, the
            // provided stirrups and this same Vy partition, so the shear result and the chord
            // check below use one tensile partition.
            ShearDesignResult shearDesignResult = designCode.CheckShearDesign(section, gates.Demands(ulsDesignActions), shearGeometry, ShearOptionsForActions.For(baseShearOpts, ulsDesignActions) with
            {
                ProvidedStirrups = stirrups,
                TensilePartitionOverride = chordPartition
            });
            // On the origin path the partition is re-anchored at the origin computed for its own
            // depth D, applied to the gross geometry, and checked with OppositeTheStrands addends.
            // It is recorded with no chord flag.
            if (chordPartitionOrigin != null)
            {
                LongitudinalChordAdequacyResult longitudinalChordAdequacyResult = designCode.CheckLongitudinalChordAdequacy(section, new ChordAddends.OppositeTheStrands(shearDesignResult, torque), SectionCheckEngine.ApplyPartition(section, grossGeom, chordPartition.WithOrigin(chordPartitionOrigin(chordPartition.D))), ulsDesignActions.Mx, ulsDesignActions.N, units);
                oppositeTheStrands.Add(lc.Id);
                levers.Record(lc, null, longitudinalChordAdequacyResult.UtilizationRatio);
                return longitudinalChordAdequacyResult;
            }

            ChordAddends chordAddends;
            // Addends are chosen as follows. Along the member and off peak, CappedAlongTheMember
            // is used when MemberPeak finds a peak, and OffPeak otherwise. Not off peak gives
            // AtPeakMoment. Off peak elsewhere gives OffPeak. A chord-less case off the capped
            // path gives TorsionAlone.
            if (!chordPathWithNoCappedPath)
            {
                if (alongTheMember && offPeak)
                {
                    ChordPeak chordPeak = gates.MemberPeak(ulsDesignActions, ct);
                    if (chordPeak != null)
                    {
                        chordAddends = new ChordAddends.CappedAlongTheMember(shearDesignResult, torque, chordPeak);
                    }
                    else
                    {
                        chordAddends = new ChordAddends.OffPeak(shearDesignResult, torque);
                    }
                }
                else if (!offPeak)
                {
                    chordAddends = new ChordAddends.AtPeakMoment(shearDesignResult, torque);
                }
                else
                {
                    chordAddends = new ChordAddends.OffPeak(shearDesignResult, torque);
                }
            }
            else
            {
                chordAddends = new ChordAddends.TorsionAlone(shearDesignResult, torque);
            }

            // On the capped path the strain-plane check is tried first, on the section returned by
            // ReadAnchorage. Checked returns at once and Unresolved withholds the case. Any other
            // outcome falls through to the sectional check below.
            if (isChordCappedPath)
            {
                StrainPlaneChordOutcome strainPlaneChordOutcome = EC2BendingStrengthCalculator.CheckChordOnStrainPlane(SectionCheckEngine.ReadAnchorage(basis, basis.UlsBondedSection, ulsDesignActions).Section, ulsDesignActions, chordAddends, shearGeometry, units, basis.AxisLetters, ct);
                if (strainPlaneChordOutcome is StrainPlaneChordOutcome.Checked checked_)
                {
                    onPlane.Add(lc.Id);
                    // A chord flag is recorded only when the case carries Vy shear or torsion;
                    // otherwise null is recorded with the ratio.
                    bool carriesChordActions = ulsDesignActions.CarriesShear(ShearAxis.Vy) || torque != null;
                    levers.Record(lc, carriesChordActions ? gates.ChordFlag(ulsDesignActions) : null, checked_.Result.UtilizationRatio);
                    return checked_.Result;
                }

                if (strainPlaneChordOutcome is StrainPlaneChordOutcome.Unresolved unresolved)
                {
                    levers.Withhold(lc, unresolved.Reason);
                    return null;
                }
            }

            // The sectional chord check is the fallback for every case that did not return above.
            // Chord-less torsion cases are also noted in torsionAlone.
            LongitudinalChordAdequacyResult sectionalChordAdequacy = designCode.CheckLongitudinalChordAdequacy(section, chordAddends, shearGeometry, ulsDesignActions.Mx, ulsDesignActions.N, units);
            if (chordPathWithNoCappedPath)
            {
                torsionAlone.Add(lc.Id);
            }

            levers.Record(lc, gates.ChordFlagWhereRead(ulsDesignActions, chordPartition, sectionalChordAdequacy), sectionalChordAdequacy.UtilizationRatio);
            return sectionalChordAdequacy;
        }
    }

    /// <summary>
    /// Holds each quantity twice: as plain doubles in mm and kN for Ratio, and as step expressions
    /// for Derivation. The caller has to fill both forms from the same values.
    /// </summary>
    private sealed class EndAnchorageScope
    {
        public ImmutableArray<Area> tensionAreaPerLayer;

        public ImmutableArray<StepExpr> caps;

        public Var strandStrength;

        public double a_l_mm;

        public double z_mm;

        public double f_Rd_kN;

        public StepExpr a_l;

        public StepExpr z;

        public StepExpr F_Rd;

        public EndAnchorageScope()
        {
        }

        /// <summary>
        /// A layer counts as in tension only when its tendon area is strictly above zero.
        /// </summary>
        internal bool CarriesTension(int i)
        {
            return tensionAreaPerLayer[i] > Area.Zero;
        }

        /// <summary>
        /// Force in layer i is its tendon area times the lesser of its cap and the strand strength.
        /// The symbol gets a numbered subscript only when there is more than one cap. caps and
        /// tensionAreaPerLayer are indexed together, so both must have an entry for i.
        /// </summary>
        internal Expr LayerForce(int i)
        {
            return (Expr.Var(((caps.Length == 1) ? SymbolDef.Natural("A_p,t") : SymbolDef.Natural("A_p,t").WithSubscriptSuffix($"{i + 1}")), tensionAreaPerLayer[i], UnitsNet.Units.AreaUnit.SquareMillimeter) with
            {
                Label = "tendon area in tension"
            }) * Expr.Min(caps[i], strandStrength);
        }

        internal double? Ratio(IDesignCase lc)
        {
            // This is the quick ratio of |V_Ed|·a_l/z + N_Ed to F_Rd, in kN, and it must stay in
            // step with Derivation. Only the shear is taken as absolute, so a negative N lowers the
            // force. For example, V = 100 kN, a_l = 200 mm, z = 400 mm and N = 20 kN give 70 kN,
            // and against F_Rd = 140 kN the ratio is 0.5.
            return RatioCheck.RatioOf(System.Math.Abs(lc.Forces.Vy_kN) * a_l_mm / z_mm + lc.Forces.N_kN, f_Rd_kN);
        }

        /// <summary>
        /// Builds F_E = |V_Ed|·a_l/z + N_Ed from the a_l, z and F_Rd expressions and returns it
        /// paired with F_Rd. Only the shear term is taken as absolute, the same as in Ratio.
        /// </summary>
        internal EndAnchorageResult Derivation(IDesignCase lc)
        {
            string symbol = "F_E";
            Expr shearPart = Expr.Abs(Expr.Var("V_{\\mathrm{Ed}}", lc.Forces.Vy_kN, "kN") with
            {
                Label = "design shear force"
            }) * a_l / z;
            Expr anchorForce = shearPart + (Expr.Var("N_{\\mathrm{Ed}}", lc.Forces.N_kN, "kN") with
            {
                Label = "design axial force"
            });
            return new EndAnchorageResult(Expr.Step(symbol, anchorForce, "Tensile force to anchor at the support", UnitConversion.Kilonewtons) with
            {
                EurocodeRef = "EC2 Eq. (9.3)"
            }, F_Rd);
        }
    }

    /// <summary>
    /// Like the anchorage scope, this holds mm/MPa doubles for Ratio and expressions for
    /// Derivation, which have to describe the same bearing.
    /// </summary>
    private sealed class BearingLengthScope
    {
        public Var span;

        public double b1_mm;

        public double fRd_MPa;

        public double fcd_MPa;

        public ImmutableDictionary<Guid, Force> reactions;

        public BearingSupport.Stated support;

        public double a3_mm;

        public double da_mm;

        public double provided_mm;

        public StepExpr b_1;

        public StepExpr f_Rd;

        public Expr f_cd;

        public Var a_3;

        public StepExpr Δa_2;

        public StepExpr Δa_3;

        public Expr provided;

        public BearingLengthScope()
        {
        }

        /// <summary>
        /// Computes span/1200, clamped to between 10 mm and 30 mm. With a span of 24000 mm the
        /// result is 20 mm. With 6000 mm it is 5 mm, raised to 10 mm. With 48000 mm it is 40 mm,
        /// lowered to 30 mm.
        /// </summary>
        internal Expr SpanTolerance()
        {
            return Expr.Clamp(span / new Const(1200.0, null), Expr.Var("Δ a_2,min", 10.0, "mm") with
            {
                Label = "smallest span tolerance allowance"
            }, Expr.Var("Δ a_2,max", 30.0, "mm") with
            {
                Label = "largest span tolerance allowance"
            });
        }

        /// <summary>
        /// Computes span/1200 + 5, clamped to between 15 mm and 40 mm. With a span of 6000 mm the
        /// result is 10 mm, raised to 15 mm. With 36000 mm it is 35 mm, which stays as it is.
        /// </summary>
        internal Expr SpanTolerancePlus5mm()
        {
            return Expr.Clamp(span / new Const(1200.0, null) + new Const(5.0, null), Expr.Var("Δ a_2,min", 15.0, "mm") with
            {
                Label = "smallest span tolerance allowance"
            }, Expr.Var("Δ a_2,max", 40.0, "mm") with
            {
                Label = "largest span tolerance allowance"
            });
        }

        internal BearingBand BandFor(Force reaction)
        {
            double reaction_N = reaction.Newtons;
            // N divided by (mm·MPa) gives mm. For example, F = 200000 N, b1 = 200 mm and fRd = 10
            // MPa give a1Rd = 100 mm.
            double a1Rd_mm = reaction_N / (b1_mm * fRd_MPa);
            foreach (BearingBand item in BearingBand.All)
            {
                // Walks the bands in the order of BearingBand.All and takes the first one whose
                // relative stress, with a1 raised to that band's minimum, is within its upper
                // bound plus 1e-9. In the example above, a minimum of 40 mm and fcd = 20 MPa give
                // 200000/(200·100·20) = 0.5.
                if (reaction_N / (b1_mm * System.Math.Max(a1Rd_mm, item.Minimum_mm) * fcd_MPa) <= item.UpperBound + 1e-9)
                {
                    return item;
                }
            }

            // When no band's bound is met, the last band in BearingBand.All is used.
            ImmutableArray<BearingBand> all = BearingBand.All;
            return all[all.Length - 1];
        }

        /// <summary>
        /// Returns null when the case has no reaction, or when its band has no allowance for the
        /// support material. Both cases are later told apart through reactions and LacksAllowance.
        /// </summary>
        internal double? Ratio(IDesignCase lc)
        {
            if (!reactions.TryGetValue(lc.Id, out var reaction))
            {
                return null;
            }

            BearingBand bearingBand = BandFor(reaction);
            double allowance;
            // This returns null when the band gives no allowance for the support material; LacksAllowance
            // reports exactly that case.
            if (bearingBand.LineSupportAllowance(support.Material) is double a2_mm)
            {
                allowance = a2_mm;
            }
            else
            {
                return null;
            }

            // Required length is max(a1 term, band minimum) + a2 + a3_mm + da_mm, divided by
            // provided_mm. Derivation's symbolic total instead uses √(Δa_2² + Δa_3²) in the place
            // of da_mm.
            return RatioCheck.RatioOf(System.Math.Max(reaction.Kilonewtons / (b1_mm * fRd_MPa) * NibStrip_mm, bearingBand.Minimum_mm) + allowance + a3_mm + da_mm, provided_mm);
        }

        internal BearingLengthResult Derivation(IDesignCase lc)
        {
            // The indexer and .Value throw when the reaction or the allowance is missing. Call
            // this only for cases where Ratio gives a ratio.
            Force force = reactions[lc.Id];
            BearingBand bearingBand = BandFor(force);
            double a2_mm = bearingBand.LineSupportAllowance(support.Material).Value;
            Var fEd = Expr.Var("F_{\\mathrm{Ed}}", force, UnitsNet.Units.ForceUnit.Kilonewton) with
            {
                Label = "design support reaction"
            };
            // Gives the bearing length needed to keep σ at f_Rd, converted from metres to mm. It
            // is then raised to the band's table minimum.
            StepExpr a1Rd = Expr.Step("a_1,Rd", fEd / (b_1 * f_Rd), "Net bearing length for the bearing stress", UnitConversion.Metres_to_mm) with
            {
                EurocodeRef = "EC2 Eq. (10.6)"
            };
            string a1Symbol = "a_1";
            Expr a1Candidates = Expr.Max(a1Rd, Expr.Var("a_1,min", bearingBand.Minimum_mm, "mm") with
            {
                Label = "minimum net bearing length",
                Annotation = MemberRowsCopy.TableMinimum(bearingBand.Label)
            });
            StepExpr a1 = Expr.Step(a1Symbol, a1Candidates, "Net bearing length", UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 Table 10.2"
            };
            StepExpr sigmaEd = Expr.Step("σ_Ed", fEd / (b_1 * a1), "Bearing stress", UnitConversion.KilonewtonPerSquareMm_to_MPa);
            // The relative stress is returned with the result so the chosen band can be shown next
            // to it.
            StepExpr relativeStress = Expr.Step((SymbolDef)"\\frac{\\sigma_{\\mathrm{Ed}}}{f_{\\mathrm{cd}}}", sigmaEd / f_cd, "Relative bearing stress", UnitConversion.Dimensionless) with
            {
                EurocodeRef = "EC2 Table 10.2"
            };
            Var a2 = Expr.Var("a_2", a2_mm, "mm") with
            {
                Label = "ineffective length at support",
                Annotation = MemberRowsCopy.IneffectiveAtSupport(SectionCheckEngine.MaterialName(support.Material), bearingBand.Label)
            };
            // Nominal length is a1 + a2 + a3 plus the root-sum-square of the two tolerance
            // deviations, compared with the provided length.
            return new BearingLengthResult(Expr.Step("a", a1 + a2 + a_3 + Expr.Sqrt(Δa_2 * Δa_2 + Δa_3 * Δa_3), "Nominal bearing length", UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 Eq. (10.5)"
            }, provided, relativeStress);
        }

        /// <summary>
        /// Returns false for a case with no reaction, so only a missing material allowance for an
        /// existing reaction reports true.
        /// </summary>
        internal bool LacksAllowance(IDesignCase lc)
        {
            if (reactions.TryGetValue(lc.Id, out var reaction))
            {
                return !BandFor(reaction).LineSupportAllowance(support.Material).HasValue;
            }

            return false;
        }
    }

    private sealed class LedgeSideScope
    {
        public LedgeSide side;

        public LedgeSideScope()
        {
        }

        /// <summary>
        /// A tie belongs to this scope only when its ledge is on the configured side.
        /// </summary>
        internal bool OnThisSide(LoadedTie tie)
        {
            return tie.Ledge.Side == side;
        }
    }

    /// <summary>
    /// Caller-filled inputs for §7.3.2 minimum reinforcement. Evaluate adds skipped case names to
    /// shallowTensionCaseNames and couldNotCompleteCaseNames as a side effect, so the caller reads
    /// those lists after evaluating cases.
    /// </summary>
    private sealed class MinReinforcementScope
    {
        public MemberType actionScope;

        public ConcreteSection section;

        public CrackSpacingCoefficients crackSpacing;

        public System.Collections.Generic.List<string> shallowTensionCaseNames;

        public AllowableCrackWidth effectiveWMax;

        public System.Collections.Generic.List<string> couldNotCompleteCaseNames;

        public ProjectFacts project;

        public double fctEff_MPa;

        public double alphaE;

        public double Es_MPa;

        public double Ac_mm2;

        public IEurocode2NationalAnnex nationalAnnex;

        public double k;

        public double fyk_MPa;

        public PerMetreUnits units;

        public CrackControlDivision division;

        public double h_mm;

        public DesignCheckResult row;

        public MinReinforcementScope()
        {
        }

        /// <summary>
        /// Returns null, and adds nothing to the lists, when no concrete is in tension. Otherwise
        /// it picks a builder: pure tension, plain bending, or bending split into parts when a
        /// flange part is in tension.
        /// </summary>
        internal SlsMinReinforcementCrackControlResult? Evaluate(IDesignCase lc)
        {
            DesignActions designActions = DesignActions.For(lc.Forces, actionScope);
            Force n = designActions.N;
            UnitsNet.Torque mx = designActions.Mx;
            UnitsNet.Torque my = designActions.My;
            TensileZoneFrame tensileZoneFrame = TensileZoneFrame.Resolve(section, n, mx, my, crackSpacing);
            TensionPartition partition = tensileZoneFrame.Partition;
            if (!partition.HasConcreteTension)
            {
                return null;
            }

            // With no net tension and steel already on the tension face, the case is listed as
            // shallow tension and not built.
            if (!partition.HasNetTension && tensileZoneFrame.TensionFaceCarriesSteel)
            {
                shallowTensionCaseNames.Add(lc.Name);
                return null;
            }

            double tensionArea_mm2 = partition.TensionArea.SquareMillimeters;
            bool pureTension = SectionCheckEngine.IsPureTension(n, mx, my);
            SlsMinReinforcementCrackControlCalculator.SigmaSAllowedInputs sigmaSAllowedInputs = null;
            // Allowed-σs inputs are built only when a crack width limit is set and the tension
            // area is positive. Otherwise null is passed to the builders.
            if (effectiveWMax is AllowableCrackWidth wMax && tensionArea_mm2 > 0.0)
            {
                SectionCheckEngine.CrackedDepths? crackedDepths = SectionCheckEngine.CrackedSpacingDepths(section, n, mx, my, crackSpacing);
                if (!crackedDepths.HasValue)
                {
                    // When cracked spacing depths cannot be found, the case is listed as not
                    // completed instead of being built without them.
                    couldNotCompleteCaseNames.Add(lc.Name);
                    return null;
                }

                sigmaSAllowedInputs = SectionCheckEngine.SigmaSInversion(project, tensileZoneFrame, wMax, crackedDepths.Value, fctEff_MPa, alphaE, Es_MPa);
            }

            // aReal is the Act of the tensile extent within Ac, and only the plain bending builder
            // uses it.
            double aReal_mm = TensileZoneGeometry.Act(section, tensileZoneFrame.Extent(Area.FromSquareMillimeters(Ac_mm2))).SquareMillimeters;
            if (pureTension)
            {
                return SlsMinReinforcementCrackControlCalculator.BuildPureTension(nationalAnnex, Ac_mm2, k, fctEff_MPa, fyk_MPa, sigmaSAllowedInputs, tensionArea_mm2, units);
            }

            // A null division gives no parts, which leads to the plain bending builder.
            ImmutableArray<CrackControlPart> partsInTension = division?.PartsInTension(tensileZoneFrame) ?? ImmutableArray<CrackControlPart>.Empty;
            if (!partsInTension.Any((CrackControlPart part) => part.Form is CrackControlKcForm.Flange))
            {
                return SlsMinReinforcementCrackControlCalculator.BuildBending(nationalAnnex, aReal_mm, Ac_mm2, k, fctEff_MPa, fyk_MPa, h_mm, n.Newtons, sigmaSAllowedInputs, tensionArea_mm2, units);
            }

            return SlsMinReinforcementCrackControlCalculator.BuildBendingParts(nationalAnnex, partsInTension, Ac_mm2, fctEff_MPa, fyk_MPa, n.Newtons, sigmaSAllowedInputs, tensionArea_mm2, units);
        }

        /// <summary>
        /// The restraint is passed by ref and only read here. The early-age build also uses the
        /// cement class and the age in days, which LongTerm leaves out.
        /// </summary>
        internal SlsMinReinforcementCrackControlResult EarlyAge(SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs? inv, ref SectionCheckEngine.RestrainedPour restraint)
        {
            return SlsMinReinforcementCrackControlCalculator.BuildRestraintEarlyAge(nationalAnnex, Ac_mm2, k, fctEff_MPa, restraint.sCement, restraint.t_days, fyk_MPa, inv, restraint.asTotal_mm2, units);
        }

        internal SlsMinReinforcementCrackControlResult LongTerm(SlsMinReinforcementCrackControlCalculator.EndRestraintSigmaSInputs? inv, ref SectionCheckEngine.RestrainedPour restraint)
        {
            return SlsMinReinforcementCrackControlCalculator.BuildRestraintLongTerm(nationalAnnex, Ac_mm2, k, fctEff_MPa, fyk_MPa, inv, restraint.asTotal_mm2, units);
        }

        /// <summary>
        /// Always throws, carrying the row's status in the message. It never returns a row.
        /// </summary>
        internal DesignCheckResult UnreachableRow()
        {
            throw new UnreachableException($"A §7.3.2 row resolved to {row.Status}: Row only ever returns Pass or Fail.");
        }
    }

    private sealed partial class PrestressedMinimumScope
    {
        public PrestressedSection section;

        public double rInf;

        public UnitsNet.Pressure sigmaCtP;

        public bool anyCaseOwesTheMinimum;

        public UnitsNet.Pressure fctEff;

        public UnitsNet.Pressure toppingSigmaCtP;

        public UnitsNet.Pressure toppingFctEff;

        public double xi;

        public bool preTensioned;

        public UnitsNet.Pressure proofStress;

        public CrackControlDivision division;

        public System.Collections.Generic.List<string> dividedToppingCaseNames;

        public IEurocode2NationalAnnex nationalAnnex;

        public double Ac_mm2;

        public SlsMinReinforcementCrackControlCalculator.SizeFactorDepth kDepth;

        public double fyk_MPa;

        public double h_mm;

        public SlsMinReinforcementCrackControlCalculator.LowerCharacteristicPrestress prestress;

        public PerMetreUnits units;

        public System.Collections.Generic.HashSet<SlsMinReinforcementCrackControlResult> overTheBars;

        public SectionCheckInput basis;

        public SectionStaging.Composite staged;

        public System.Collections.Generic.Dictionary<SlsMinReinforcementCrackControlResult, TendonsOutsideBand> outsideTheZone;

        public double highestUtilization;

        public DesignCheckResult row;

        public PrestressedMinimumScope()
        {
        }

        /// <summary>
        /// Returns null when the peak uncracked stress under this case is below sigmaCtP. Otherwise
        /// it sets anyCaseOwesTheMinimum, which stays set for later cases.
        /// </summary>
        internal SlsMinReinforcementCrackControlResult? Evaluate(IDesignCase lc, DesignActions actions)
        {
            if (section.PeakUncrackedConcreteStress(actions.N, actions.Mx, actions.My, rInf) < sigmaCtP)
            {
                return null;
            }

            anyCaseOwesTheMinimum = true;
            // When the moment does not relieve the tensioned face and a cracking state at fctEff
            // exists, the result is read at first cracking.
            if (!SectionCheckEngine.TheMomentRelievesTheTensionedFace(section, actions, rInf))
            {
                PrestressedCrackingState prestressedCrackingState = section.CrackingStateUnder(actions.N, actions.Mx, actions.My, fctEff, rInf);
                if (prestressedCrackingState != null)
                {
                    return AtReading(lc, prestressedCrackingState, actions.N, actions.My, new SlsMinReinforcementCrackControlCalculator.CrackingReading.AtFirstCracking());
                }
            }

            // The reading depends on whether prestress alone, with both moments set to zero,
            // brings the peak stress to fctEff: if it does, ThePrestressCracksTheFace, otherwise
            // NoFirstCrackingState. Either way the state under the full case is used.
            SlsMinReinforcementCrackControlCalculator.CrackingReading.UnderTheCase reading = ((!(section.PeakUncrackedConcreteStress(actions.N, UnitsNet.Torque.Zero, UnitsNet.Torque.Zero, rInf) >= fctEff)) ? new SlsMinReinforcementCrackControlCalculator.CrackingReading.UnderTheCase.NoFirstCrackingState() : new SlsMinReinforcementCrackControlCalculator.CrackingReading.UnderTheCase.ThePrestressCracksTheFace());
            return AtReading(lc, section.StateUnderTheCase(actions.N, actions.Mx, actions.My, rInf), actions.N, actions.My, reading);
        }
    }
}
