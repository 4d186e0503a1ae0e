/*
 * Builds the brittle failure check for prestressed sections as a chain of displayable step
 * expressions. TendonAreaShare turns the prestress-share outcome into the factor k, and Check
 * multiplies k into the tendon area for A_p,red. Check then compares the frequent moment with the
 * resistance at that reduced area. Its two local helpers build the ratio, or an infinite
 * utilisation when no resistance can be found. Both steps carry their EN 1992-2 clause references
 * so the report can cite them.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Brittle failure criterion of the accidental combination (EN 1992-2 §6.1(109)): the share of the tendon area
/// that counts, and the utilisation of the moment the section can still resist with it.
/// </summary>
public static class EC2BrittleFailureCalculator
{
    /// <summary>The area-share clause.</summary>
    public const string ReducedAreaClause = "EN 1992-2 §6.1(109)a)ii)";

    /// <summary>The moment-resistance clause.</summary>
    public const string ReducedResistanceClause = "EN 1992-2 §6.1(109)a)iii)";

    /// <summary>
    /// The share of a tendon's area that counts, from what the prestress leaves in the
    /// concrete (§6.1(109)a)ii)).
    /// </summary>
    public static StepExpr TendonAreaShare(PrestressShareAtTensileStrength share, CalcValue<Pressure> f_ctm)
    {
        // Each outcome of the share calculation yields the same symbol k, so later steps can use
        // it without knowing which case applied. In the two Reached cases k = (σ_c,Ed −
        // f_ctm)/σ_c,p; for example 5 MPa, 3 MPa and 8 MPa give (5 − 3)/8 = 0.25. The staged case
        // builds σ_c,Ed as a sum over the loading conditions. The two limit cases fix k at 0 or 1
        // and add an annotation saying why.
        var step = share switch
        {
            PrestressShareAtTensileStrength.Reached reached => Expr.Step("k",
                (Expr.Var("σ_c,Ed", reached.StressWithoutPrestress, PressureUnit.Megapascal) with { Label = "stress without prestress",
                    Explanation = "At the fibre that governs $k$, on the uncracked section under this combination "
                        + "with no prestress." }
                 - f_ctm.Expr)
                / (Expr.Var("σ_c,p", reached.CompressionFromPrestress, PressureUnit.Megapascal) with { Label = "compression from prestress",
                    Explanation = "At the same fibre, from the full prestress at $\\sigma_{pm,\\infty}$." }),
                "Share of the tendon area at the tensile strength", UnitConversion.Dimensionless),
            PrestressShareAtTensileStrength.ReachedUnderStagedStresses reached => Expr.Step("k",
                (StagedStressExpr.Sum("σ_c,Ed", reached.StressWithoutPrestress, 1.0,
                     "Stress under the loads in both loading conditions and the differential shrinkage")
                    with { Explanation = "At the fibre that governs $k$, on the uncracked section under this "
                        + "combination with no prestress." }
                 - f_ctm.Expr)
                / (Expr.Var("σ_c,p", reached.CompressionFromPrestress, PressureUnit.Megapascal) with { Label = "compression from prestress",
                    Explanation = "At the same fibre, from the full prestress at $\\sigma_{pm,\\infty}$." }),
                "Share of the tendon area at the tensile strength", UnitConversion.Dimensionless),
            PrestressShareAtTensileStrength.UncrackedWithoutPrestress => Expr.Step("k",
                    new Const(0, null),
                    "Share of the tendon area at the tensile strength", UnitConversion.Dimensionless)
                with { Annotation = "With no prestress the peak tension under this combination stays below "
                    + "$f_{ctm}$." },
            PrestressShareAtTensileStrength.CracksAtFullPrestress => Expr.Step("k",
                    new Const(1, null),
                    "Share of the tendon area at the tensile strength", UnitConversion.Dimensionless)
                with { Annotation = "The peak tension exceeds $f_{ctm}$ even with the full prestress, so the "
                    + "whole tendon area is taken." }
        };
        // The clause is set once here, after the switch, so all four cases carry it, including the
        // two that already had an annotation added.
        return step with { EurocodeRef = ReducedAreaClause };
    }

    /// <summary>
    /// Brittle failure. The <paramref name="tendonAreaShare"/> multiplies into <paramref name="tendonArea"/>
    /// for $A_{p,red}$, and <paramref name="reducedResistance"/> is the moment resistance at the reduced area,
    /// or the note an unconverged solve or an eccentricity past the axial capacity leaves.
    /// </summary>
    public static BrittleFailureResult Check(Torque frequentMoment, StepExpr tendonAreaShare,
        Area tendonArea, ReducedMomentResistance reducedResistance, AccidentalPartialFactors factors, PerMetreUnits units)
    {
        // The symbolic product keeps k visible in the report, and A_p is read in square
        // millimetres. For example, k = 0.25 with A_p = 1200 mm² gives A_p,red = 300 mm².
        var reducedArea = Expr.Step("A_p,red",
            (tendonAreaShare * (Expr.Var("A_p", tendonArea.SquareMillimeters, units.AreaLabel) with { Label = "tendon area" })),
            "Reduced tendon area", units.Area) with { EurocodeRef = ReducedAreaClause };

        // The absolute value lets a hogging moment be checked by its magnitude, in the same way
        // the solved resistance below is taken through Math.Abs.
        var M_freq = Expr.Var("M_freq", Math.Abs(frequentMoment.KilonewtonMeters), units.MomentLabel) with { Label = "frequent bending moment" };
        // The outer Match has three branches: a solved resistance, no tendon area left, or only
        // unbonded tendons. The solved branch again splits three ways: a moment, an axial load
        // beyond capacity, or a solve that did not converge. The two branches without bonded
        // tension give a resistance of zero. The two failed solves give an infinite utilisation
        // with the cause attached instead of a moment.
        var (ratioExpr, ratio, m_Rd) = reducedResistance.Match(
            (solved, onTheComposite) => solved.Match(
                m => Ratio(Math.Abs(m.KilonewtonMeters),
                    onTheComposite
                        ? BrittleFailureCopy.ReducedResistanceSolve(factors) + " On the composite section, the topping acting with the slab."
                        : BrittleFailureCopy.ReducedResistanceSolve(factors)),
                () => Unbounded("$N_{Ed}$ exceeds the section's axial capacity, so there is no $M_{Rd}$ at this load. "
                    + "Reduce $N_{Ed}$ or enlarge the section or its reinforcement."),
                () => Unbounded("The ULS bending solve did not converge at this load, so $M_{Rd}$ is unknown.")),
            () => Ratio(0,
                "No tendon area remains and no bonded bar carries tension, so the section resists no moment."),
            () => Ratio(0,
                "Unbonded tendons are not counted and no bonded bar carries tension, so the section resists no moment."));

        // In the Unbounded cases m_Rd is null, so ReducedResistance carries no step there.
        return new BrittleFailureResult(ratioExpr, ratio, reducedArea, m_Rd);

        (Expr, double, StepExpr) Ratio(double m_Rd_kNm, string explanation)
        {
            // The moment is stored as a constant in kN·m. The explanation tells the reader how it
            // was found: a bending solve with the accidental factors, or no tension carrier at
            // all.
            var resistance = Expr.Step("M_Rd,red", new Const(m_Rd_kNm, null),
                "Moment resistance with the reduced tendon area", units.MomentKnm) with
            { EurocodeRef = ReducedResistanceClause, Explanation = explanation };
            // The utilisation expression and the ratio come from RatioCheck.For, so the displayed
            // η and the value IsPassing tests stay in step.
            var utilisation = RatioCheck.For(M_freq, resistance);
            return (utilisation.Eta, utilisation.Ratio, resistance);
        }

        (Expr, double, StepExpr) Unbounded(string cause)
        {
            // An infinite η is shown as a step with the cause as its annotation, because there is
            // no moment to divide by.
            var label = Expr.Step("η", new Const(double.PositiveInfinity, null),
                "Brittle failure utilisation", UnitConversion.Dimensionless) with { Annotation = cause };
            // Positive infinity makes IsPassing false, since it is never ≤ 1.0.
            return (label, double.PositiveInfinity, null!);
        }
    }
}
