/*
 * Works out, for one ledge under one design case, how heavily the outer link legs that hang the
 * slab reaction are used, together with the shear and torsion utilisations those same legs carry.
 * The constructor builds the per-leg hanging resistance once and settles once whether torsion can
 * use a closed link. For() reads every arm of the case's ULS actions through Read, ranks them by
 * utilisation, and then reads the governing arm again to return it. Read either withholds with a
 * caveat line or states a result made of a hanger step, an optional shear step and an optional
 * torsion step.
 */
using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial class LedgeTieModel
    {
        private sealed partial record TieGeometry;

        private sealed record TieTerms(Expr Reaction, TieGeometry Geometry)
        {
            /// <summary>
            /// These pass-throughs let callers read the geometry terms without reaching through
            /// Geometry.
            /// </summary>
            public Expr Arm => Geometry.Arm;
            public Expr Depth => Geometry.Depth;
            public Expr TieCentre => Geometry.TieCentre;
            public Expr YieldStrength => Geometry.YieldStrength;
        }
    }

    private sealed record TieScalars(bool Fits, double Inclination, double Required_mm2PerMm);

    /// <summary>
    /// What reading the hanger legs at one arm produces: a stated result, or a reading withheld
    /// with its refusal line.
    /// </summary>
    private abstract record HangerReading
    {
        /// <summary>A read arm, carrying its verdict.</summary>
        public sealed record Stated(LedgeHangerResult Result) : HangerReading;

        /// <summary>An arm no standing method could read, carrying the Caveat and Remedy lines.</summary>
        public sealed record Withheld(string Caveat, string? Remedy = null) : HangerReading;
    }

    /// <summary>
    /// Reads the link legs that hang a ledge's slab reaction at the governing arm of a design case,
    /// adding the shear and, where torsion is not neglected, the torsion the same legs carry. A
    /// reading that rests on no standing method comes back withheld with its refusal line.
    /// </summary>
    private sealed class LedgeHangerModel
    {
        private readonly SectionCheckInput _basis;
        private readonly ConcreteSection _section;
        private readonly CancellationToken _ct;
        private readonly ShearTorsionGates _gates;
        /// <summary>
        /// Built once in the constructor and used as the divisor of every hanger step.
        /// </summary>
        private readonly StepExpr _legResists;
        /// <summary>
        /// The constructor sets Link only when the cage closes; in every other case Reason holds
        /// the refusal copy and Link stays null.
        /// </summary>
        private readonly (ClosedLink? Link, string? Reason) _torsion;

        public LedgeHangerModel(SectionCheckInput basis, LinkCageReading cage, ConcreteSection section, CancellationToken ct)
        {
            _basis = basis;
            _section = section;
            _ct = ct;
            _gates = GatesFor(basis);

            var leg = cage.OuterLeg;
            // A_sw1 / s gives area per length in mm²/mm; times the design strength it gives N/mm,
            // which equals kN/m. For example, 50 mm² at 200 mm spacing is 0.25 mm²/mm, and at 435
            // N/mm² that is 108.75 kN/m.
            var legAreaPerSpacing =
                (Expr.Var("A_sw1", leg.A_sw1, AreaUnit.SquareMillimeter) with { Label = "area of one link leg" })
                / (Expr.Var("s", leg.Spacing, LengthUnit.Millimeter) with { Label = "link spacing" });
            var legStrength = basis.DesignCode.GetSteelDesignStrength(leg.F_ywk);
            _legResists = Expr.Step(
                    "F_Rd,h",
                    legAreaPerSpacing * legStrength.Expr,
                    "Force one link leg hangs per metre",
                    UnitConversion.NewtonsPerMillimetre_to_kNPerMetre)
                with { EurocodeRef = ClauseCitation.Reference("9.2.5(1)") };

            var clauses = basis.DesignCode.Version.TorsionClauses;
            // Without a torsion geometry there is no sub-section decomposition, so the link is
            // left unset and the refusal is stored for Read.
            if (_gates.TorsionGeometry is not { } geometry)
            {
                _torsion = (null, TorsionCheckCopy.NoSubSectionDecomposition(clauses));
            }
            else
            {
                // The NoClosedLink arm throws because a cage that reaches this point is expected
                // to read as a link.
                _torsion = TorsionLinkCage.For(cage, geometry) switch
                {
                    TorsionLinkCage.Closes closes => (closes.Link, null),
                    TorsionLinkCage.WiderThanEveryRectangleItCrosses =>
                        (null, TorsionCheckCopy.CageWiderThanEveryRectangle(clauses)),
                    TorsionLinkCage.EnclosesSeveralRectanglesEqually =>
                        (null, TorsionCheckCopy.CageEnclosesSeveralRectanglesEqually(clauses)),
                    TorsionLinkCage.NoClosedLink =>
                        throw new UnreachableException("A placed cage always reads as a link."),
                };
            }
        }

        public HangerReading For(IDesignCase lc, LedgeReaction ledge)
        {
            var project = _basis.Project;
            // A withheld reading scores as positive infinity, so it ranks above any finite
            // utilisation ratio.
            var governing = UlsDesignActions
                .For(lc, _section, project.MemberType, project.MinimumEccentricity)
                .GoverningArm(arm => Read(arm, ledge, lc) is HangerReading.Stated stated
                    ? stated.Result.UtilizationRatio
                    : double.PositiveInfinity);
            // The winning arm is read a second time because the readings from ranking are not
            // kept.
            return Read(governing, ledge, lc);
        }

        private HangerReading Read(UlsDesignActions actions, LedgeReaction ledge, IDesignCase lc)
        {
            // The lever arm is checked only when shear is present; a solve that does not converge
            // withholds the reading before any demand is built.
            if (actions.CarriesShear() && _gates.LeverArm(actions, _ct) is ShearLeverArm.NotConverged)
            {
                return new HangerReading.Withheld("Lever arm solve did not converge.");
            }

            var shearDemand = LinkShearDemand(
                _section,
                _gates,
                actions,
                _gates.Demands(actions),
                ShearAxis.Vy,
                _basis.Project.StirrupsY.Value);
            // When the demand is null there is no shear part, and shear stays null unless torsion
            // supplies one.
            var shear = shearDemand is null
                ? null
                : new TorsionLinksShear(ShearAxis.Vy, shearDemand.V_Ed, _gates.TrussShear(shearDemand));

            StepExpr? torsionStep = null;
            // Torsion adds a step only when it is carried and the gates do not neglect it.
            if (actions.CarriesTorsion() && !_gates.NeglectsTorsion(actions))
            {
                // A missing link withholds the reading with the reason recorded at construction.
                if (_torsion.Link is not { } link)
                {
                    return new HangerReading.Withheld(_torsion.Reason!);
                }

                // The shear demand, if any, goes to the torsion check so that the combined shear
                // it returns can replace the plain one.
                IReadOnlyList<TorsionLinksShearDemand> demands = shearDemand is not null ? [shearDemand] : [];
                switch (_gates.TorsionLinks(actions, link, demands))
                {
                    case TorsionLinksOutcome.Stated stated:
                        var torsion = stated.Result;
                        shear = torsion.Shear;
                        // η_T is T_Ed divided by the torsional resistance from the stated outcome.
                        torsionStep = Expr.Step(
                                "η_T",
                                (Expr.Var("T_Ed", torsion.T_Ed, TorqueUnit.KilonewtonMeter) with { Label = "design torsional moment" })
                                / torsion.T_Rds.Expr,
                                "Torsion on the loaded leg",
                                UnitConversion.Dimensionless)
                            with { EurocodeRef = ClauseCitation.Reference("6.3.2(2)") };
                        break;
                    case TorsionLinksOutcome.TorsionRefused refused:
                        return new HangerReading.Withheld(TorsionCheckCopy.AxialStressNotBelowFcd(refused.Refusal));
                }
            }

            // With no longitudinal steel on the tension face the truss has no chord, so the
            // reading is withheld along with a remedy line.
            if (shear is { Capacity: ShearCapacityResult.NoTensionChord })
            {
                return new HangerReading.Withheld(
                    ShearCheckCopy.TorsionLinksNoSteelOnTensionFace,
                    "Add longitudinal steel near the tension face.");
            }

            // η_h is the slab reaction for this case over F_Rd,h. For example, 60 kN/m against
            // 108.75 kN/m gives about 0.55.
            var hangerStep = Expr.Step(
                    "η_h",
                    (Expr.Var("V_Ed,l", ledge.Reaction_kNPerM[lc.Id], "kN/m") with { Label = "design slab reaction on the ledge" })
                    / _legResists,
                    "Slab reaction on the loaded leg",
                    UnitConversion.Dimensionless)
                with { EurocodeRef = ClauseCitation.Reference("9.2.5(1)") };

            // The cast expects the capacity to be Truss once NoTensionChord has been ruled out
            // above.
            StepExpr? shearStep = shear is null
                ? null
                : Expr.Step(
                        "η_V",
                        shear.V_Ed.Expr / ((ShearCapacityResult.Truss)shear.Capacity).V_Rds.Expr,
                        "Shear on the loaded leg",
                        UnitConversion.Dimensionless)
                    with { EurocodeRef = "EC2 Eq. (6.8)" };

            // The shear and torsion steps are null when those actions took no part in this arm.
            return new HangerReading.Stated(new LedgeHangerResult(ledge.Side, hangerStep, shearStep, torsionStep));
        }
    }
}
