/*
 * Holds the nested scope objects the section check engine builds for its shear, torsion, bending
 * and anchorage checks. Each scope stores captured inputs as public fields that the caller fills
 * in, and exposes small methods that are passed on as per-case delegates. AnchoredBendingScope is
 * shared: BendingUtilizationScope and BendingScanScope read its load path, action cache and lazily
 * built capped scan, and cappedCoupled is only meaningful once CappedScan has run.
 * BendingScanScope and LinksNearASupportScope also write results back into their own fields (the
 * scanned and floorSenses collections, and the theConcreteCarries flag) as cases are processed.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class HollowCoreCrackingScope
    {
        public SectionCheckInput basis;
        public HollowCoreWebShearReading.General general;

        /// <summary>
        /// Its signature matches the cracked delegate field of HollowCoreWebShearScope, and it
        /// passes the stored general web-shear reading to the design code alongside the caller's
        /// arguments.
        /// </summary>
        internal bool CrackedInBending(ConcreteSection section, SectionShearGeometry geometry, ShearCalculationOptions options)
            => basis.DesignCode.HollowCoreCrackedInBending(section, geometry, options, general);
    }

    private sealed class MomentAtScope
    {
        public Func<IDesignCase, Length, Torque?> momentAt;
        public IDesignCase designCase;

        /// <summary>
        /// Binds one design case to the two-argument moment lookup so a caller can query by
        /// distance alone; a null torque from the lookup is passed through unchanged.
        /// </summary>
        internal Torque? At(Length distance) => momentAt(designCase, distance);
    }

    private sealed class GeneralLayerScope
    {
        public SectionCheckInput basis;
        public SectionPrestress prestress;

        /// <summary>
        /// Resolves a strand layer against the prestress placements and the basis's fully bonded
        /// tendon stresses, so every layer of one check uses the same prestress.
        /// </summary>
        internal GeneralTendonLayer Of(StrandLayer layer)
            => GeneralLayerOf(layer, prestress.Tendons.Placements, basis.FullyBondedMemberTendonStresses);
    }

    private sealed class ToppedUnitShearScope<TResult> where TResult : class, IPopupDesignResult
    {
        public SectionCheckInput basis;
        public CheckContext<SectionCheckInput, IDesignCase> ctx;
        public IReadOnlyList<IDesignCase> cases;
        public HollowCorePlank plank;
        public Func<ConcreteSection, ToppedSection, SectionShearGeometry, Length, Force, Force, ShearCalculationOptions, TResult> check;
        public string detailNote;
        public CancellationToken ct;

        /// <summary>
        /// The guards run in order: a missing section, then any torqued case, then no case with Vy
        /// shear. Only the first torqued case found is named, and it stops the whole check rather
        /// than that case alone. Geometry and base options are built once from the bare section;
        /// each case's callback returns null when its split carries no Vy shear.
        /// </summary>
        internal DesignCheckResult Rows(ToppedSection topped, LoadingConditionSplits.Stated stated)
        {
            var section = basis.Section;
            if (section is null)
                return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

            var torqued = cases.FirstOrDefault(CarriesTorque);
            if (torqued != null)
                return ctx.CouldNotEvaluate(torqued.Name, torqued.Id,
                    "Annex F.2.2 has no torsion term for a unit with a structural topping, so a torque cannot be verified here. Set T to zero, or verify the torque on the unit by hand.",
                    true);

            if (!stated.ByCase.Values.Any(SplitCarriesVyShear<TResult>))
                return ctx.NothingToCheck("Shear is zero in every ULS combination.");

            // The plank height is stored in millimetres and is passed to the check as the overall
            // depth of the bare unit.
            var h = Length.FromMillimeters(plank.OverallHeight_mm);
            var options = ShearOptionsFor(basis, null);
            var geometry = basis.DesignCode.ExtractShearGeometry(section, options);
            return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired<TResult>(ctx, cases, lc =>
            {
                // Slab-alone and composite shears go in as magnitudes, so a split of -40 kN and 25
                // kN reaches the check as 40 kN and 25 kN. The `with` copy sets the case's own
                // axial force without altering the shared options.
                var split = stated[lc.Id];
                if (!SplitCarriesVyShear<TResult>(split))
                    return null;
                var actions = basis.UlsActionsOf(lc, section);
                return check(section, topped, geometry, h, split.SlabAlone.Vy.Abs(), split.Composite.Vy.Abs(),
                    options with { AppliedAxialForce = actions.N });
            }, detailNote, ct);
        }
    }

    private sealed class HollowCoreWebShearScope
    {
        public MemberType memberType;
        public ShearCalculationOptions options;
        public SectionCheckInput.UlsActionCache ulsActions;
        public Func<ConcreteSection, SectionShearGeometry, ShearCalculationOptions, bool> cracked;
        public ConcreteSection section;
        public SectionShearGeometry geometry;
        public (Length, string)? outermostWeb;
        public TorsionWidth? torsionWidth;
        public Func<ConcreteSection, SectionShearGeometry, Length, Force, ShearCalculationOptions, HollowCoreTorsion?, IDesignCase, HollowCoreWebShearResult> check;
        public Length h;

        /// <summary>
        /// Reads the case's raw forces through DesignActions rather than the ULS action cache that
        /// the other methods use.
        /// </summary>
        internal bool ForcesCarryShear(IDesignCase lc)
            => DesignActions.For<IForceComponents>(lc.Forces, memberType).CarriesShear(ShearAxis.Vy);

        /// <summary>
        /// Returns a copy of the shared options carrying this case's axial force and moments, so
        /// each case is judged for cracking and shear under its own actions.
        /// </summary>
        internal ShearCalculationOptions OptionsFor(UlsDesignActions actions)
            => options with { AppliedAxialForce = actions.N, AppliedMoments = ShearOptionsForActions.Moments(actions) };

        /// <summary>
        /// True only when the case carries Vy shear and the section is not cracked in bending under
        /// that case's axial force and moments.
        /// </summary>
        internal bool CarriesShearUncracked(IDesignCase lc)
        {
            var actions = ulsActions.Of(lc);
            return actions.CarriesShear(ShearAxis.Vy) && !cracked(section, geometry, OptionsFor(actions));
        }

        internal HollowCoreWebShearResult? WebShear(IDesignCase lc)
        {
            var actions = ulsActions.Of(lc);
            if (!actions.CarriesShear(ShearAxis.Vy))
                return null;

            // The torque is read from the case's stated forces, not from the ULS actions used for
            // the shear.
            var torque = lc.Forces.T_kNm;
            HollowCoreTorsion? torsion = null;
            if (TorsionDemand.Carries(Torque.FromKilonewtonMeters(torque)))
            {
                // Torsion input needs both the outermost web (its length and label) and a torsion
                // width; if either is missing, a carried torque ends in an UnreachableException.
                if (outermostWeb is not { } web || torsionWidth is null)
                    throw new UnreachableException("A torque reached a plank with no outermost web; the side-by-side guard returns before this.");
                torsion = new HollowCoreTorsion(Torque.FromKilonewtonMeters(torque), web.Item1, web.Item2, torsionWidth);
            }
            // The shear goes in as a positive magnitude, so -60 kN and 60 kN give the same result.
            return check(section, geometry, h, Force.FromKilonewtons(Math.Abs(actions.Vy.Kilonewtons)), OptionsFor(actions), torsion, lc);
        }
    }

    private sealed class AnchoredBendingScope
    {
        public IToppedSlab? topping;
        public ConcreteSection section;
        /// <summary>
        /// Null until CappedScan first runs; cappedCoupled is set at the same moment and stays
        /// false before then.
        /// </summary>
        public ExactScan? cappedScan;
        public StrandAnchorage.Capped? cappedAnchorage;
        public CancellationToken ct;
        public bool cappedCoupled;
        public UlsLoadPath loadPath;
        public BendingCalculationOptions options;
        public SectionCheckInput.UlsActionCache ulsActions;
        public SectionCheckInput basis;
        public Lazy<Expr> gateStrength;
        /// <summary>
        /// Assigned on first use by BendingUtilizationScope and then reused for every later case.
        /// </summary>
        public Func<UlsDesignActions, StepExpr>? tensileShift;

        // A unit carrying a structural topping is one monolithic section for the whole scan.
        internal ConcreteSection Topped(ConcreteSection slab)
            => slab is PrestressedSection prestressed && topping != null
                ? topping.On(prestressed).Composite
                : slab;

        /// <summary>
        /// Computes the gate strength afresh on every call; it does not go through the gateStrength
        /// field.
        /// </summary>
        internal Expr GateStrength() => AnchorageGateStrength(section);

        // Computed once, on first demand.
        internal ExactScan CappedScan()
        {
            if (cappedScan is null)
            {
                // Requires cappedAnchorage to be set; BendingUtilizationScope calls this only on
                // its branch where it is not null.
                var capped = Topped(cappedAnchorage!.Section);
                cappedScan = new ExactScan(capped, ct);
                cappedCoupled = capped.HasCoupledBendingAxes;
            }
            return cappedScan;
        }

        /// <summary>
        /// Keeps only the first element of the scan tuple, the utilization value, which is the
        /// shape ReadAnchorage expects for its capped-scan callback.
        /// </summary>
        internal double CappedScanValue(UlsDesignActions actions)
            => CappedScan().ScanValue(actions, loadPath, cappedCoupled).Item1;

        /// <summary>
        /// The plain design result is returned as it is unless the reading is uncracked, carries
        /// tension and has a valid named utilization. Only then, and only for a NoLimit arm, is a
        /// second design run on the capped section with the strands at their anchorage cap.
        /// </summary>
        internal BendingDesignResult Design(AnchorageReading reading)
        {
            var result = BendingCalculator.CheckBendingDesign(Topped(reading.Section), reading.Actions, options, default);
            if (reading is not AnchorageReading.Uncracked uncracked || !uncracked.CarriesTension
                || result is null || !result.IsValid || result.UtilizationExpr is not NamedExpr own)
                return result;

            var capped = uncracked.Arm is CrackingArm.NoLimit noLimit
                ? BendingCalculator.CheckBendingDesign(Topped(noLimit.Capped.Section), noLimit.Own,
                    options with { StrandsAtTheirAnchorageCap = true }, default)
                : null;
            var cappedUtilization = capped is not null && capped.IsValid && capped.UtilizationExpr is NamedExpr named
                ? named
                : null;

            // The result whose utilization is higher supplies the other fields, and a tie goes to
            // the capped result. For example, own 0.8 and capped 0.9 keeps the capped result.
            // Either way the utilization expression is replaced by the uncracked reading's
            // combination of the two.
            return (cappedUtilization is not null && cappedUtilization.Evaluate() >= own.Evaluate() ? capped! : result) with
            {
                UtilizationExpr = uncracked.Utilization(own, cappedUtilization),
                CrackingProximity = new CrackingProximity(uncracked.CrackingProximity, uncracked.Gate.PeakTension),
                CrackingArm = uncracked.Arm?.Step(options.Units, cappedUtilization is null ? null : PureBendingResistance(capped!))
            };
        }

        internal AnchorageReading Read(IDesignCase lc)
            => ReadAnchorage(basis, section, ulsActions.Of(lc), gateStrength, CappedScanValue);
    }

    private sealed class BendingUtilizationScope
    {
        public ExactScan baseScan;
        public bool baseCoupled;
        public double f_ctk_MPa;
        public AnchoredBendingScope anchored;

        /// <summary>
        /// Chooses scan, coupling and actions by one of three paths. With no capped anchorage, the
        /// base scan uses the case's own actions. When peak tension is at or below f_ctk, the base
        /// scan is used and an uncracked utilization is also formed. Above f_ctk, the capped scan
        /// is used with tensile-shifted actions.
        /// </summary>
        internal (UlsUtilizationBasis, double)? Utilization(IDesignCase lc)
        {
            ExactScan scan;
            bool coupled;
            var own = anchored.ulsActions.Of(lc);
            UlsDesignActions actions;
            double? uncrackedUtilization = null;
            if (anchored.cappedAnchorage is null)
            {
                scan = baseScan;
                coupled = baseCoupled;
                actions = own;
            }
            else
            {
                var peakTension = AnchoragePeakTension_MPa(anchored.basis.Prestress, own);
                if (peakTension <= f_ctk_MPa)
                {
                    scan = baseScan;
                    coupled = baseCoupled;
                    actions = own;
                    // The uncracked utilization is the tension ratio unless the tension is
                    // positive and the cracking arm is NoLimit, in which case the arm's own
                    // utilization is used. With f_ctk 3.0 MPa and a peak of 1.5 MPa, the ratio is
                    // 0.5.
                    uncrackedUtilization = peakTension > 0d
                        && CrackingArmOf(anchored.basis, anchored.basis.Prestress, own, f_ctk_MPa, anchored.CappedScanValue) is CrackingArm.NoLimit noLimit
                        ? noLimit.OwnUtilization
                        : peakTension / f_ctk_MPa;
                }
                else
                {
                    scan = anchored.CappedScan();
                    coupled = anchored.cappedCoupled;
                    // Creating the delegate on the shared anchored scope lets every later case on
                    // this path reuse it.
                    anchored.tensileShift ??= arm => TensileShiftLength(anchored.basis, arm);
                    actions = own.WithTensileShift(anchored.tensileShift);
                }
            }

            // When alternates exist, the governing arm is picked by scan utilization, and that arm
            // is then scanned again to obtain both the value and its basis.
            var governing = actions.Alternates.IsEmpty
                ? actions
                : actions.GoverningArm(a => scan.ScanValue(a, anchored.loadPath, coupled).Item1);
            var (utilization, utilizationBasis) = scan.ScanValue(governing, anchored.loadPath, coupled);
            // The basis always comes from the scan, while the utilization is the larger of the two
            // values: a scanned 0.4 against an uncracked 0.5 reports 0.5.
            return (utilizationBasis,
                uncrackedUtilization is { } uncracked && uncracked > utilization ? uncracked : utilization);
        }
    }

    private sealed class BendingScanScope
    {
        public Dictionary<Guid, AnchorageReading> readings;
        public Dictionary<Guid, IBendingScan> scans;
        public ImmutableDictionary<Guid, MinimumMomentSense>.Builder floorSenses;
        public Dictionary<Guid, BendingScanReading> scanned;
        public AnchoredBendingScope anchored;

        /// <summary>
        /// Both dictionaries must already hold the case's id, because their indexers throw on a
        /// missing key. Coupling is judged on the topped section, so a structural topping is
        /// accounted for.
        /// </summary>
        internal BendingScanReading Scan(IDesignCase loadCase)
        {
            var reading = readings[loadCase.Id];
            var scan = scans[loadCase.Id];
            var coupled = anchored.Topped(reading.Section).HasCoupledBendingAxes;
            var actions = reading.Actions.Alternates.IsEmpty
                ? reading.Actions
                : reading.Actions.GoverningArm(a => scan.Scan(a, anchored.loadPath, coupled).UtilizationRatio);
            // A floor sense is recorded only when alternates were weighed and the chosen arm
            // carries an eccentricity floor.
            if (!reading.Actions.Alternates.IsEmpty && actions.EccentricityFloor is { } floor)
                floorSenses[loadCase.Id] = floor.Sense;

            var scanReading = scan.Scan(actions, anchored.loadPath, coupled);
            // For uncracked readings the scanned ratio is passed through the reading's own
            // utilization before being stored. A second scan of the same case overwrites the
            // earlier entry.
            var stored = reading is AnchorageReading.Uncracked uncracked
                ? scanReading with { UtilizationRatio = uncracked.Utilization(scanReading.UtilizationRatio) }
                : scanReading;
            scanned[loadCase.Id] = stored;
            return stored;
        }

        internal BendingDesignResult Design(IDesignCase loadCase)
            => anchored.Design(readings[loadCase.Id]);
    }

    private sealed class LinksNearASupportScope
    {
        public SectionCheckInput basis;
        public SectionCheckInput.UlsActionCache actions;
        public ShearGates gates;
        public ConcreteSection section;
        public PerMetreUnits units;
        public bool theConcreteCarries;
        public ProvidedShearReinforcement stirrups;
        public Func<LoadNearASupport, ImmutableArray<ProvidedShearReinforcement>> linksInTheCentralZone;

        /// <summary>
        /// Returns null when there are no member loads near a support, the case carries no Vy
        /// shear, the concrete alone carries the loads, or the design with links yields no
        /// effective depth.
        /// </summary>
        internal LinksNearASupportResult? Check(IDesignCase lc)
        {
            var loads = basis.MemberLoadsNearASupport?.Invoke(lc);
            if (loads is null || loads.Loads.IsEmpty)
                return null;

            var ulsActions = actions.Of(lc);
            if (!ShearDemands.Carries(ulsActions.Vy))
                return null;

            var demand = Force.FromKilonewtons(Math.Abs(ulsActions.Vy.Kilonewtons));
            var options = ShearOptionsForActions.For(gates.ShearOptionsY, ulsActions);
            // The first design has no stirrups and decides whether the concrete carries the loads.
            // Any single case that passes sets the flag, and nothing here resets it.
            if (EC2LoadsNearASupport.TheConcreteCarries(basis.DesignCode.CheckShearDesign(section, demand, options), loads, units))
            {
                theConcreteCarries = true;
                return null;
            }

            var withLinks = basis.DesignCode.CheckShearDesign(section, demand, options with { ProvidedStirrups = stirrups });
            if (withLinks.Capacity.D is not { } d)
                return null;

            // V_Rd is passed only when the capacity is a Stated result; otherwise null goes in.
            return EC2LoadsNearASupport.AgainstTheLinks(withLinks.V_Ed, d,
                (withLinks.Capacity as ShearCapacityResult.Stated)?.V_Rd, loads, linksInTheCentralZone,
                basis.DesignCode.GetSteelDesignStrength, basis.Project.Detailing.Value.LinkFyk, units);
        }
    }

    private sealed partial class MemberShearScope
    {
        public bool alongTheMember;
        public MemberType memberType;
        public CheckContext<SectionCheckInput, IDesignCase> ctx;
        public ConcreteSection section;
        public MinimumEccentricityMode minimumEccentricityMode;
        public ShearTorsionGates gates;
        public bool prestressed;
        public HashSet<Guid> torqueCaseIds;
        public LeverArmTally<SectionCheckInput, IDesignCase> levers;
        public CancellationToken ct;
        public IDesignCase? beyondCapacity;
        public Eurocode2DesignCode designCode;
        public ShearCalculationOptions baseShearOpts;
        public ProvidedShearReinforcement stirrups;
        public SectionShearGeometry grossGeom;
        public PerMetreUnits units;
        public HashSet<Guid> oppositeTheStrands;
        public bool offPeak;
        public SectionCheckInput basis;
        public HashSet<Guid> onPlane;
        public HashSet<Guid> torsionAlone;

        /// <summary>
        /// Gives back the row only for a section check; along the member it yields null.
        /// </summary>
        internal DesignCheckResult? Required(DesignCheckResult row)
        {
            if (!alongTheMember)
                return row;
            return null;
        }

        internal bool CarriesTorsion(IDesignCase lc)
            => DesignActions.For<IForceComponents>(lc.Forces, memberType).CarriesTorsion();

        internal DesignCheckResult SwitchedOff()
            => ctx.SwitchedOff("Section assumed to be at the peak moment.", CheckSwitch.ChordAdequacyOptIn);

        /// <summary>
        /// Rebuilds the ULS actions on every call, so ShearMagnitude, CarriesShear and
        /// DemandsTorsion each compute them again.
        /// </summary>
        internal UlsDesignActions UlsDemand(IDesignCase lc)
            => UlsDesignActions.For(lc, section, memberType, minimumEccentricityMode);

        internal bool ActionsDemandTorsion(UlsDesignActions a)
            => a.CarriesTorsion() && !gates.NeglectsTorsion(a);

        internal bool DemandsTorsion(IDesignCase lc)
            => ActionsDemandTorsion(UlsDemand(lc));

        /// <summary>
        /// A bending case always holds. A non-prestressed case without bending never holds. A
        /// prestressed section check holds. Along the member, it fails only when a solved arm holds
        /// no bonded strand, so an unsolved arm holds.
        /// </summary>
        internal bool LeverArmHolds(UlsDesignActions actions, ShearLeverArm arm)
        {
            if (ForceRegime.Bends(actions.My.KilonewtonMeters))
                return true;
            if (!prestressed)
                return false;
            if (!alongTheMember)
                return true;
            var lostEveryBond = arm is ShearLeverArm.Solved solved && !solved.HoldsABondedStrand;
            return !lostEveryBond;
        }

        internal double ShearMagnitude(IDesignCase lc)
            => Math.Abs(UlsDemand(lc).Vy.Kilonewtons);

        internal bool CarriesShear(IDesignCase lc)
            => UlsDemand(lc).CarriesShear(ShearAxis.Vy);

        /// <summary>
        /// An origin is given only for a prestressed, non-bending case whose solved arm holds every
        /// bonded strand and leaves some bars outside tension. With centroid heights of 80 and 380,
        /// the separation is 300 mm, so depth 450 mm gives an origin between chords at 150 and 450
        /// mm.
        /// </summary>
        internal Func<Length, ShearLeverArmOrigin>? LeverArmOrigin(UlsDesignActions actions, ShearLeverArm arm)
        {
            if (!prestressed || ForceRegime.Bends(actions.My.KilonewtonMeters) || arm is not ShearLeverArm.Solved solved)
                return null;
            if (!solved.HoldsEveryBondedStrand)
                return null;

            var inTension = solved.InTension;
            var outsideTension = solved.BarsOutsideTension.Select(r => r.Geom).ToList();
            if (outsideTension.Count == 0)
                return null;

            var separation = Length.FromMillimeters(Math.Abs(WeightedCentroidHeight(inTension.ToList()) - WeightedCentroidHeight(outsideTension)));
            return depth => ShearLeverArmOrigin.BetweenChords(depth - separation, depth);
        }
    }
}
