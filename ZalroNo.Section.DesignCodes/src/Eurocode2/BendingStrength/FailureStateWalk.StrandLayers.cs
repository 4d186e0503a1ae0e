/*
 * Builds the symbolic steps that a failure-state walk states for each strand layer: the prestress,
 * the net-section quantities, the decompression strain and prestrain, the strand stress read from
 * the design curve, and the force of an unbonded layer. Decompression first tries
 * WalkedDecompression, which needs NetSectionLeaves and PrestressForce and must reproduce the
 * solve's strain, and otherwise states the solve's value. Walker fields hold state across calls:
 * _prestressNoted and _decompressionNoted let only the first statement carry its note, _netSection
 * caches the net section (null results included), _decompressionData keeps each decompression's
 * solved strain and _forces gathers layer forces with their depths.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using Serilog;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    private sealed partial class Walker
    {
        // The strand's prestress: after all losses where a loss chain ends at its stress, else as entered.
        // The first such statement says where the losses came from.
        private Var Prestress(UltimateBondedStrandTerm first, int? index)
        {
            StrandGeometry strand = first.Strand;
            Pressure sigmaPk = strand.Material.PrestressStress;
            // A loss report is used only if its chain ends at the entered stress; with no losses
            // object or no such chain the plain σ_pm is stated. Either way the value is the
            // entered stress, and only the symbol and label change.
            PrestressLossReport? report = losses?.ChainEndingAt(sigmaPk);
            if (report is null)
                return Reg(Expr.Var("σ_pm" + Suffix(index), sigmaPk, PressureUnit.Megapascal) with { Label = "tendon prestress" });

            Var sigmaPmInfinity = Expr.Var("σ_pm,∞" + Suffix(index), sigmaPk, PressureUnit.Megapascal) with { Label = "prestress after all losses" };
            // Only the first strand stated after losses gets the annotation, because the flag is
            // set on that call and every later call returns here.
            if (_prestressNoted)
                return Reg(sigmaPmInfinity);
            _prestressNoted = true;

            return Reg(sigmaPmInfinity with
            {
                Annotation = report.Mode switch
                {
                    LossInputMode.Computed => "After the computed losses: elastic shortening, creep, shrinkage and relaxation (EC2 5.10).",
                    LossInputMode.Manual => FailureStateWalkCopy.LossesEntered(
                        report.ElasticShorteningLoss.Expr.ToSymbol(), report.ElasticShorteningLoss.ResultPlainText,
                        report.TimeDependentLoss.Expr.ToSymbol(), report.TimeDependentLoss.ResultPlainText),
                },
            });
        }

        // The net section's leaves (E_cm, A_n, I_n and the eccentricity), stated only where the decompression
        // solve was under prestress alone with a positive force.
        private NetSection? NetSectionLeaves()
        {
            // Item1 marks that the lookup has run, and it is set before any early return, so a
            // null outcome is cached too and the checks below run at most once.
            if (_netSection.Item1)
                return _netSection.Item2;
            _netSection = (true, null);

            if (section is not PrestressedSection prestressed)
                return null;
            DecompressionStrainSolve solve = prestressed.DecompressionSolve;
            if (solve.Actions is not PrestressStatedUnder.PrestressAlone
                || solve.ConcreteModulus is not { } concreteModulus
                || !(solve.PrestressForce.Newtons > 0d))
                return null;

            // e = −M/P. For example, M = −300 kNm and P = 1000 kN give e = 0.3 m, which the
            // annotation reads as below the centroid.
            Length eccentricity = Length.FromMeters(-solve.PrestressMomentAboutCentroid_x.NewtonMeters / solve.PrestressForce.Newtons);

            Var modulus = Expr.Var("E_cm", concreteModulus, PressureUnit.Gigapascal) with { Label = "concrete elastic modulus" };
            // EA in newtons divided by E_cm in pascals leaves square metres, and the 1e6 factor
            // turns them into square millimetres: EA = 3.3e10 N with E_cm = 33 GPa gives 1 m²,
            // stated as 1e6.
            Var area = Expr.Var("A_n", solve.EA.Newtons / concreteModulus.Pascals * 1e6, units.AreaLabel) with
            {
                Label = "net section area",
                Annotation = PrestressStatedUnderCopy.NetSection(solve.CountsBars, TendonStressAtZeroConcreteStrain.AppliedToOf(section)),
            };
            Var secondMoment = Expr.Var("I_n", solve.EI_xx_NewtonSquareMeters / concreteModulus.Pascals * 1e12, units.SecondMomentLabel) with
            {
                Label = "net second moment of area",
            };
            // An eccentricity that would display as zero is dropped, so the concrete stress below
            // reduces to P/A_n.
            Var? e = LengthPrecision.ShowsAsZero(eccentricity)
                ? null
                : Expr.Var("e", eccentricity, LengthUnit.Meter) with
                {
                    Label = "prestress eccentricity",
                    Annotation = "Measured down from the centroid of the net section.",
                };

            _netSection = (true, new NetSection(modulus, area, secondMoment, e, solve.Centroid));
            return _netSection.Item2;
        }

        // The decompression strain restated from the net section; null where it cannot be, or where the
        // restated value does not reproduce the solve's.
        private StepExpr? WalkedDecompression(StrandLayer.Bonded layer, int? index)
        {
            if (NetSectionLeaves() is not { } net || PrestressForce() is not { } force)
                return null;

            UltimateBondedStrandTerm first = layer.Terms[0];
            // With a single strand, or all strands at one depth, the strand's eccentricity is
            // taken as e itself and the e² form is used.
            bool oneDepth = layers.Strands.Count == 1 || layers.StrandsShareADepth;
            // With an eccentricity, strands at several depths and no layer index, no e_p can be
            // named, so the value is left to be stated from the solve.
            if (net.Eccentricity is not null && !oneDepth && !index.HasValue)
                return null;

            // e_p is positive when the strand's centroid Y is below the net section's centroid Y.
            Var? strandEccentricity = net.Eccentricity is null || oneDepth
                ? null
                : Expr.Var("e_p" + Suffix(index), net.Centroid.Y - first.Strand.Centroid.Y, LengthUnit.Meter) with
                {
                    Label = "strand depth below centroid",
                };

            // The three cases are P/A_n, P/A_n + P·e²/I_n, and P/A_n + P·e·e_p/I_n. For example, P
            // = 1000 kN over A_n = 250000 mm² with no eccentricity gives 0.004 kN/mm², shown as 4
            // MPa through the conversion.
            Expr stress = (net.Eccentricity, strandEccentricity) switch
            {
                (null, _) => force / net.Area,
                ({ } e, null) => force / net.Area + force * Expr.Pow(e, 2d) / net.SecondMoment,
                ({ } e, { } ep) => force / net.Area + force * e * ep / net.SecondMoment,
            };

            StepExpr concreteStress = Expr.Step("σ_c,p" + Suffix(index), stress,
                FailureStateWalkCopy.Layered("Concrete stress at the strand", index),
                UnitConversion.KilonewtonPerSquareMm_to_MPa, 2, null);
            // Carrying on the example, 4 MPa / 33 GPa gives about 0.121‰, shown to three decimals.
            StepExpr strain = Expr.Step("ε_ce" + Suffix(index), concreteStress / net.Modulus,
                FailureStateWalkCopy.Layered("Concrete strain at the strand", index),
                UnitConversion.PermilleIdentity, 3, null);

            // The solve's strains are compression-positive and scaled to permille so they match
            // the walked step. The restated value must fall within the span of every term's
            // strain, widened by a tolerance of 1e-9 of the largest magnitude plus
            // DecompressionStrainFloor.
            List<double> solved = layer.Terms.Select(t => t.CompressionPositiveDecompressionStrain * 1000d).ToList();
            double tolerance = 1e-9 * solved.Max(v => Math.Abs(v)) + DecompressionStrainFloor;
            double restated = strain.Evaluate();
            if (restated < solved.Min() - tolerance || restated > solved.Max() + tolerance)
            {
                log?.Debug("Failure-state walk: the restated eps_ce of strand layer {Index} does not reproduce the solve's; it is stated as a value.", index);
                return null;
            }

            // The leaves go through Reg only once the check has passed, so a rejected walk passes
            // none of them.
            Reg(force);
            Reg(concreteStress);
            Reg(net.Modulus);
            Reg(net.Area);
            Reg(net.SecondMoment);
            if (net.Eccentricity is { } eccentricity)
                Reg(eccentricity);
            if (strandEccentricity is not null)
                Reg(strandEccentricity);
            return strain;
        }

        /// <summary>
        /// ε_pe = σ_pm / E_p in permille, to two decimals; for example 1000 MPa / 195 GPa gives
        /// about 5.13‰.
        /// </summary>
        private StepExpr Prestrain(Var sigmaPm, StrandGrade grade, int? index) =>
            Reg(Expr.Step("ε_pe" + Suffix(index), sigmaPm / grade.Ep,
                FailureStateWalkCopy.Layered("Strand prestrain", index),
                UnitConversion.PermilleIdentity, 2, null));

        // The decompression strain, walked where it can be, else stated from the solve. The first statement
        // carries what it is stated under.
        private Expr Decompression(StrandLayer.Bonded layer, int? index)
        {
            PrestressStatedUnder statedUnder = TendonStressAtZeroConcreteStrain.StatedUnderOf(section);
            string annotation = PrestressStatedUnderCopy.ConcreteStrainAtTheStrand(statedUnder, TendonStressAtZeroConcreteStrain.AppliedToOf(section));
            string explanation = PrestressStatedUnderCopy.TransferCombinationNamed(statedUnder);
            // The old flag is read before it is set, so only the first call, whether walked or
            // stated, carries the annotation and explanation.
            bool noted = _decompressionNoted;
            _decompressionNoted = true;

            Expr decompression;
            if (WalkedDecompression(layer, index) is { } walked)
            {
                decompression = noted ? walked : walked with { Annotation = annotation, Explanation = explanation };
            }
            else
            {
                Var stated = Expr.Strain("ε_ce" + Suffix(index), layer.Terms[0].CompressionPositiveDecompressionStrain, 3, 0) with
                {
                    Label = "decompression strain",
                };
                decompression = noted ? stated : stated with { Annotation = annotation, Explanation = explanation };
            }

            // The solve's strain of the layer's first term, in permille, is kept under the
            // expression that is returned.
            _decompressionData[decompression] = layer.Terms[0].CompressionPositiveDecompressionStrain * 1000d;
            return Reg(decompression);
        }

        // The strand stress at the given strain: the anchorage cap where it governs, elastic up to ε_pd, the
        // inclined branch up to ε_ud, and σ_ud beyond. Null for a compressive strain past the elastic range.
        private LayerStress? StrandStress(StrandGrade grade, AnchorageCappedStrandProfile? capped, StrandDesignCurve curve,
            StepExpr strain, string tag, int? index)
        {
            double permille = strain.Evaluate();
            double value = permille / 1000d;
            // PastLimit is only ever switched on, so a single strain beyond ε_ud marks the grade
            // for every later layer.
            grade.PastLimit |= permille > grade.EpsilonUd.Value;

            // The cap applies only to tensile strain. The curve is queried at the negated strain
            // and its result negated, so the comparison is in tension-positive terms: a curve
            // stress of 1300 MPa against a cap of 1200 MPa states the cap.
            if (capped is not null && value > 0d && -curve.GetStress(-value).Megapascals > capped.Cap.Megapascals)
            {
                Var cap = Reg(Expr.Var("σ_cap" + Suffix(index), capped.Cap, PressureUnit.Megapascal) with
                {
                    Label = "anchorage-capped strand stress",
                    Annotation = "The stress the strand's anchorage develops at this section (EC2 8.10.2.3).",
                });
                return new LayerStress(cap, FailureStateWalkCopy.Capped(cap.ToSymbol()));
            }

            // The elastic branch covers strains of either sign up to ε_pd in magnitude.
            if (Math.Abs(permille) <= grade.EpsilonPd.Evaluate())
            {
                return new LayerStress(Reg(Expr.Step(SymbolDef.Natural("σ").WithSubscriptSuffix(tag), grade.Ep * strain,
                    FailureStateWalkCopy.Layered("Strand stress", index),
                    UnitConversion.Megapascals, null, null) with
                {
                    Annotation = FailureStateWalkCopy.Elastic(Limit(grade.EpsilonPd)),
                }), null);
            }

            // Compressive strain past the elastic range has no branch here.
            if (permille < 0d)
                return null;

            if (permille <= grade.EpsilonUd.Value)
            {
                return new LayerStress(Reg(Expr.Step(SymbolDef.Natural("σ").WithSubscriptSuffix(tag), grade.Inclined(strain),
                    FailureStateWalkCopy.Layered("Strand stress", index),
                    UnitConversion.Megapascals, null, null) with
                {
                    EurocodeRef = "EC2 3.3.6(7)",
                }), null);
            }

            // Past ε_ud the stress is held at σ_ud, with a note saying so.
            return new LayerStress(grade.SigmaUd,
                FailureStateWalkCopy.PastStrandLimit(grade.EpsilonUd.ToSymbol(), grade.SigmaUd.ToSymbol()));
        }

        // An unbonded layer: its stress is taken from the solve rather than from strain compatibility.
        private bool AddUnbondedLayer(StrandLayer.Unbonded layer, int? index)
        {
            UltimateUnbondedStrandTerm first = layer.Terms[0];
            string tag = Tag("p", index);
            Var depth = StrandDepth(tag, layer.Depth);
            Expr area = LayerArea("p", index, [.. layer.Terms.Select(t => t.Strand.Area)], layers.StrandsShareASize(units));

            // The stress is the first term's force over that strand's area: 150 kN on 150 mm²
            // gives 1000 MPa.
            Var stress = Reg(Expr.Var("σ_p,ULS" + Suffix(index),
                Pressure.FromMegapascals(first.TensionPositiveForce.Newtons / first.Strand.Area.SquareMillimeters),
                PressureUnit.Megapascal) with
            {
                Label = "unbonded tendon stress",
                Annotation = "Unbonded: not strain-compatible (EC2 5.10.8(2)).",
            });

            // The layer area times this stress must match the summed term forces to within
            // ForceAgreementRel, with 1 as the absolute allowance. Otherwise the layer is reported
            // through Mismatch and no force is added.
            if (!Agrees(area.Evaluate() * stress.Value, layer.Terms.Sum(t => t.TensionPositiveForce.Newtons), ForceAgreementRel, 1d))
                return Mismatch("unbonded strand force", tag);

            StepExpr force = Reg(Expr.Step("F_" + tag, area * stress,
                FailureStateWalkCopy.Layered("Strand force", index), units.Force, null, null));
            // The force is stored with its depth for the later force and moment sums.
            _forces.Add((force, depth));
            return true;
        }
    }
}
