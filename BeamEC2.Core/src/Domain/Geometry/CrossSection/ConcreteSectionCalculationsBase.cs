using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using UnitsNet;
using UnitsNet.Units;
using BeamEC2.Core.Domain.Analysis.Eurocode;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

/// <summary>
/// Shape-neutral part of the section calculations: a subclass gives Height, the width function and
/// the area, centroid and inertia formulas, and the base class combines them into the SLS procedure
/// below.
/// </summary>
public abstract class ConcreteSectionCalculationsBase
{
    public abstract Func<Length, Calculation<Length>> ReinforcementWidth { get; }
    public abstract Calculation<Length> Height { get; }

    public abstract (Calculation<Torque>, Calculation<Length>) Get_MRd(CrossSectionReinforcement reinforcement,
        Pressure fyd, Pressure fcd, Pressure fck);

    public abstract (Calculation<Area>, Calculation<double>) GetMinimumLongitudinalReinforcement732
        (INationalAnnex nationalAnnex, bool considerPureTension);

    /// <summary>
    /// Receives an effective tension height; the public overload further down derives that height
    /// and then delegates here.
    /// </summary>
    protected abstract Calculation<Area> Get_Ac_ef(Calculation<Length> hc_eff);
    /// <summary>
    /// State-I and state-II members take alpha, so steel enters as an alpha-weighted area; both
    /// reinforcement sides are passed, the main one first.
    /// </summary>
    public abstract Calculation<Area> Get_A_I(Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    public abstract Calculation<Area> Get_A_II(Calculation<Length> x_II, Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    public abstract Calculation<Length> Get_xtp_I(Calculation<Area> A_I, Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    public abstract Calculation<Length> Get_xtp_II(Calculation<Length> x_II, Calculation<Area> A_II,
        Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    /// <summary>
    /// Called only when the axial load is about zero; its result serves as both the neutral-axis
    /// depth and the centroid of the cracked section.
    /// </summary>
    protected abstract Calculation<Length> Get_x_II_OnlyBending(Calculation<double> alpha,
        CrossSectionReinforcement reinforcement);

    public abstract Calculation<AreaMomentOfInertia> Get_I_I(Calculation<Length> x_tp, Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    /// <summary>
    /// Takes both the neutral-axis depth and the cracked-section centroid, which are the same under
    /// pure bending and differ under axial load.
    /// </summary>
    protected abstract Calculation<AreaMomentOfInertia> Get_I_II(Calculation<Length> x_II,
        Calculation<Length> x_tp, Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement);

    /// <summary>
    /// Returns an error result when there is no reinforcement and the section is cracked or forced
    /// cracked, and a state-I-only result when uncracked. Otherwise it returns state-I and state-II
    /// values with zeta interpolation. considerSectionCracked forces the cracked path,
    /// considerSectionUncracked only changes which inertia and curvatures are reported as
    /// governing, and considerShrinkageInStressCalcs adds shrinkage force and moment to the
    /// stresses.
    /// </summary>
    public SLS_CrossSectionCalculation CalculateSLS(Force N_short, Force N_long, Torque M_short, Torque M_long,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement,
        IConcreteQuality concreteQuality, IReinforcementQuality reinforcementQuality,
        Calculation<double> phi_creep, Calculation<double> shrinkage, INationalAnnex nationalAnnex,
        double crackSafetyFactor, bool considerSectionCracked, bool considerShrinkageInStressCalcs,
        bool considerSectionUncracked)
    {
        Pressure fck = concreteQuality.fck;
        Pressure Ecm = concreteQuality.Ecm;
        Pressure Es = reinforcementQuality.Es;
        Pressure fyk = reinforcementQuality.fyk;
        // d is measured to the main layer nearest the edge, e.g. h = 500 mm with layers 40 and 90
        // mm from the edge gives d = 460 mm.
        var distanceToEdge = reinforcement.ReinforcementLayers.DefaultIfEmpty().Min(layer => layer.DistanceToEdge);
        var d = Calculation<Length>.Success(Height.Result - distanceToEdge, "d",
            "", "", x => x.ToUnitValue());
        
        var N_load = (N_long + N_short);
        var oppositeReinforcement_A = oppositeReinforcement.Area;
        // Shrinkage force is Es times the steel area of both sides times the shrinkage value, and
        // zero unless shrinkage enters the stress calculations, e.g. 200 GPa · 2000 mm² · 0.0003 =
        // 120 kN.
        var N_shrk_Value = considerShrinkageInStressCalcs ? Es * (reinforcement.Area + oppositeReinforcement_A) * shrinkage : Force.Zero;

        Calculation<double> alpha;
        var N_shrk = Calculation<Force>.Success(N_shrk_Value, $"F{"cs".Sub()}", $"E{"s".Sub()} \\cdot \\left(A{"sl,ue".Sub()} + A{"sl,le".Sub()}\\right) \\cdot {shrinkage.Symbol}",
            $"{Es.ToUnitValue(0, 0).ToLaTeX(false)} \\cdot \\left({reinforcement.Area.ResStr} + {oppositeReinforcement_A.ResStr}\\right) \\cdot {shrinkage.ResStrWithUnit}", x => x.ToUnitValue());
        // Provisional load moment without axial-force eccentricity; it only weights the creep
        // factor below and is replaced once the state-I centroid is known.
        var M_load = Calculation<Torque>.Success(M_long + M_short, new Calculation<Torque>.LatexSymbol("M", "load"),
            x => x.ToUnitValue());
        Calculation<Torque>? M_shrk = null;

        // Short-term modular ratio, e.g. 200 / 33 GPa ≈ 6.06; it is replaced later by the
        // effective ratio including creep.
        alpha = (Calculation<double>.Success(Es / Ecm, "\\alpha",
            $"\\frac{{ E{"s".Sub()} }}{{ E{"cm".Sub()} }}",
            $"\\frac{{ {Es.Gigapascals.RoundToDisplayStringLatex(0, 1)} }}{{ {Ecm.Gigapascals.RoundToDisplayStringLatex(0, 1)} }}",
            x => x.ToUnitValue()));

        Calculation<double> phi_creep_eff;
        // Creep is scaled by the long-term share of the moment only when creep is nonzero, some
        // load acts, and M_long differs from M_long + M_short by more than 0.1 kNm. Otherwise the
        // input creep factor is kept. Example: phi 2.0, M_long 60 and M_short 40 kNm give 2.0 · 60
        // / 100 = 1.2.
        if ((double)phi_creep != 0)
        {

            if (!(Precision.AlmostEqual(M_load.Result.KilonewtonMeters, 0) && Precision.AlmostEqual(N_load.Kilonewtons, 0)))
            {
                if ((M_long - M_load.Result).Abs() > 0.1.KilonewtonMeters())
                {
                    var phi_creep_eff_Value = phi_creep * M_long / M_load;
                    phi_creep_eff = Calculation<double>.Success(phi_creep_eff_Value, $"\\varphi{"eff".Sub()}",
                        $"{phi_creep.Symbol} \\frac{{ M{"long".Sub()} }}{{ M{"long".Sub()} + M{"short".Sub()} }}",
                        $"{phi_creep.ResStr} \\frac{{ {M_long.ToUnitValue(2, 0).ToLaTeX(false)} }}{{ {M_long.ToUnitValue(2, 0).ToLaTeX(false)} + {M_short.ToUnitValue(2, 0).ToLaTeX(false)} }}",
                        x => x.ToUnitValue(), phi_creep.LatexEquationLines);
                }
                else
                {
                    phi_creep_eff = phi_creep;
                }
            }
            else
            {
                phi_creep_eff = phi_creep;
            }
        }
        else
        {
            phi_creep_eff = phi_creep;
        }
                    
        var phi = phi_creep_eff;
        // With creep, alpha becomes alpha(1 + phi), e.g. 6.06 · 2.2 ≈ 13.3; with phi = 0 the
        // short-term ratio is kept.
        if ((double)phi != 0)
        {
            alpha = Calculation<double>.Success(alpha * (1 + phi.Result), "\\alpha" + "eff".Sub(),
                $"{alpha.Symbol} \\left(1+{phi.Symbol}\\right)", $"{alpha.ResStr} \\left(1+{phi.ResStr}\\right)", x => x.ToUnitValue(),
                new List<LatexEquationLine> { phi.LatexEquationLine }.Concat(alpha.LatexEquationLines).ToList());
        }

        // Effective concrete modulus used for every curvature below, e.g. 33 / 2.2 = 15 GPa; with
        // phi = 0 it equals Ecm.
        var Ec_c_ef = Calculation<Pressure>.Success(Ecm / (1 + phi), "Ec" + "ef".Sub(),
            $"\\frac{{ E{"cm".Sub()} }}{{ 1 + {phi.Symbol} }}",
            $"\\frac{{ {Ecm.Gigapascals.RoundToDisplayStringLatex(0, 1)} }}{{ 1 + {phi.ResStr} }}",
            x => x.ToUnit(PressureUnit.Gigapascal).ToUnitValue());

        // These three calls must run in this order, because the centroid needs the area and the
        // inertia needs the centroid.
        var A_I = Get_A_I(alpha, reinforcement, oppositeReinforcement);
        var x_tp_I = Get_xtp_I(A_I, alpha, reinforcement, oppositeReinforcement);
        var I_I = Get_I_I(x_tp_I, alpha, reinforcement, oppositeReinforcement);

        // Axial force acts at mid-height, so its offset to the transformed centroid adds a moment.
        // For example, N = 100 kN, h = 500 mm and x_tp = 240 mm give 100 · 0.01 = 1 kNm extra. The
        // shrinkage moment is taken about the same centroid.
        M_load = Calculation<Torque>.Success(M_short + M_long + N_load * (0.5 * Height - x_tp_I),
            new Calculation<Torque>.LatexSymbol("M", "load"), x => x.ToUnitValue());
        M_shrk = Get_M_shrinkage(x_tp_I);

        // Stresses carry tension as positive and compression as negative. The first call evaluates
        // the fibre at h - x_tp_I from the centroid, which feeds the crack check, and the second
        // call evaluates the fibre at -x_tp_I, on the opposite face.
        var sigma_cc_I = Get_sigma_c(N_load, N_shrk, M_load, M_shrk, Calculation<Length>.Success(Height.Result - x_tp_I.Result, $"\\left({Height.Symbol} - {x_tp_I.Symbol}\\right)",
            "", "", x => x.ToUnitValue()), A_I, I_I, considerShrinkageInStressCalcs, "t,I");
        var sigma_ct_I = Get_sigma_c(N_load, N_shrk, M_load, M_shrk, Calculation<Length>.Success(-x_tp_I.Result, $"-{x_tp_I.Symbol}",
            "", "", x => x.ToUnitValue()), A_I, I_I, considerShrinkageInStressCalcs, "c,I");

        // Under pure bending the state-I neutral axis is the centroid; otherwise it is
        // interpolated from the two edge stresses by Get_x_I, which receives the -x_tp_I fibre
        // stress first.
        var x_I = Precision.AlmostEqual(N_load.Kilonewtons, 0) ? x_tp_I : Get_x_I((Pressure)sigma_ct_I, (Pressure)sigma_cc_I);

        // Concrete stress at the reinforcement level, z = d - x_tp_I; the shrinkage force is
        // passed as zero here, while the shrinkage moment still enters when shrinkage counts in
        // stresses.
        var sigma_s_I = Get_sigma_c(N_load, (Calculation<Force>)Force.Zero, M_load, M_shrk, Calculation<Length>.Success(d.Result - x_tp_I.Result, $"\\left({d.Symbol} - {x_tp_I.Symbol}\\right)",
            "", "", x => x.ToUnitValue()), A_I, I_I, considerShrinkageInStressCalcs, "t,I,zs");


        Calculation<Pressure> sigma_s_eff_I;
        if (reinforcement.Any())
        {
            // Steel stress is alpha times the concrete stress at its level, capped at fyk. With
            // shrinkage, Es times the shrinkage value is subtracted and the result is floored at
            // zero. Example: alpha 13.3 and 2 MPa give 26.6 MPa; if Es · shrinkage were -60 MPa
            // this becomes 86.6 MPa.
            var sigma_s_eff_I_Value =
                considerShrinkageInStressCalcs
                    ? MathHelper.Max(Pressure.Zero,
                        -Es * shrinkage + MathHelper.Min(alpha * sigma_s_I.Result, fyk))
                    : MathHelper.Min(alpha * sigma_s_I.Result, fyk);
            var symbol = "\\sigma" + "s,eff".Sub();
            var latex = considerShrinkageInStressCalcs
                ? $"\\frac{{ -F{"cs".Sub()} }}{{ A{"s".Sub()} }} + {alpha.Symbol} \\cdot {sigma_s_I.Symbol}"
                : $"{alpha.Symbol} \\cdot {sigma_s_I.Symbol}";
            var strLatex = considerShrinkageInStressCalcs
                ? $"-{(Es * shrinkage).ToUnitValue(1, 1).ToLaTeX(false)} + {alpha.ResStr} \\cdot {sigma_s_I.ResStr}"
                : $"{alpha.ResStr} \\cdot {sigma_s_I.ResStr}";
            // The shrinkage-moment derivation is appended to the report lines unless shrinkage is
            // excluded from stresses and that moment is at most 0.1 kNm.
            sigma_s_eff_I = Calculation<Pressure>.Success(sigma_s_eff_I_Value, symbol,
                latex,
                strLatex, x => x.ToUnitValue(1, 0),
                !considerShrinkageInStressCalcs && M_shrk.Result.Abs() <= 0.1.KilonewtonMeters()
                    ? sigma_s_I.LatexEquationLines
                    : sigma_s_I.LatexEquationLines.Concat(M_shrk.LatexEquationLines).ToList());
        }
        else
        {
            // Without reinforcement the steel stress is reported as zero with a note instead of
            // being computed.
            sigma_s_eff_I = Calculation<Pressure>.Custom(Pressure.Zero,
                "\\sigma" + "s,eff".Sub(), x => x.ToUnitValue(1, 0), "(No reinforcement)");
        }

        // Curvature in 1/m from SI units, e.g. 100 kNm / (15 GPa · 5·10⁻³ m⁴) = 1e5 / 7.5e7 ≈
        // 1.33·10⁻³ 1/m.
        var curvature_I = Calculation<double>.Success(M_load.Result.NewtonMeters / (Ec_c_ef.Result.Pascals * I_I.Result.MetersToTheFourth),
            "\\frac{ 1 }{ r" + "I,load".Sub() + " }",
            $"\\frac{{ {M_load.Symbol} }}{{ {Ec_c_ef.Symbol} \\cdot {I_I.Symbol} }}",
            $"\\frac{{ {M_load.ResStr} }}{{ {Ec_c_ef.ResStr} \\cdot {I_I.ResStr} }}", x => x.ToUnitValue(2,4));
        // Shrinkage curvature uses the same stiffness, so it is zero whenever Get_M_shrinkage
        // rounded the moment to zero.
        var curvature_I_shrk = Calculation<double>.Success(M_shrk.Result.NewtonMeters / (Ec_c_ef.Result.Pascals * I_I.Result.MetersToTheFourth),
            "\\frac{ 1 }{ r" + "I,shrinkage".Sub() + " }",
            $"\\frac{{ {M_shrk.Symbol} }}{{ {Ec_c_ef.Symbol} \\cdot {I_I.Symbol} }}",
            $"\\frac{{ {M_shrk.ResStr} }}{{ {Ec_c_ef.ResStr} \\cdot {I_I.ResStr} }}", x => x.ToUnitValue(2,4));

        var sigma_cr = nationalAnnex.CrackStress(concreteQuality.fctm, concreteQuality.fctk005, crackSafetyFactor);
        // The ratio of the tension-face stress to the cracking stress drives the cracked and
        // uncracked choices below, together with the flags; for example, 3.5 / 2.9 ≈ 1.21 means
        // cracked.
        var IsCracked = Calculation<double>.Success(sigma_cc_I.Result / sigma_cr.Result, string.Empty,
            sigma_cc_I.Result > sigma_cr.Result
                ? sigma_cc_I.Symbol + "  >   " + sigma_cr.Symbol
                : sigma_cc_I.Symbol + " \\leq " + sigma_cr.Symbol,
            sigma_cc_I.Result > sigma_cr.Result
                ? sigma_cc_I.ResStr + "  >   " + sigma_cr.ResStr
                : sigma_cc_I.ResStr + " \\leq " + sigma_cr.ResStr,
            x => x <= 1
                ? x.ToUnitValue(0, 1, "Section is uncracked.")
                : x.ToUnitValue(0, 1, "Section is cracked."),
            sigma_cc_I.LatexEquationLines);

        // The | operator binds tighter than &&, so this reads as: no reinforcement and (ratio
        // above 1 or cracking forced). In that case an error result carrying only the crack ratio
        // is returned.
        if (!reinforcement.Any() && IsCracked > 1 | considerSectionCracked)
        {
            var error = SLS_CrossSectionCalculation.Error;
            error.IsCracked = IsCracked;
            return error;
        }

        var curvature_I_total = Calculation<double>.Success(curvature_I.Result + curvature_I_shrk.Result,
            "\\frac{ 1 }{ r" + "I".Sub() + " }",
            $"{curvature_I.Symbol} + {curvature_I_shrk.Symbol}",
            $"{curvature_I.ResStr} + {curvature_I_shrk.ResStr}", x => x.ToUnitValue(2,4),
            curvature_I.LatexEquationLines,
            curvature_I_shrk.LatexEquationLines);

        // Uncracked exit: state-II fields get error placeholders and zeta is 0. A ratio of exactly
        // 1 skips this return and runs the state-II loop, yet the later choices still treat it as
        // uncracked, since they test for a ratio above 1.
        if (IsCracked < 1 && !considerSectionCracked)
        {
            return new SLS_CrossSectionCalculation(IsCracked,
                x_I,
                Calculation<Length>.Error(default(Length), "Calculation error."),
                I_I,
                sigma_ct_I,
                Calculation<Pressure>.Error(default(Pressure), "Calculation error."),
                Calculation<Pressure>.Error(default(Pressure), "Calculation error."),
                sigma_s_eff_I,
                Calculation<Pressure>.Error(default(Pressure), "Calculation error."),
                curvature_I,
                curvature_I_shrk,
                curvature_I_total,
                curvature_I.Result,
                curvature_I_shrk.Result,
                curvature_I_total,
                (double) curvature_I,
                (double) curvature_I_shrk,
                M_load + M_shrk,
                new SLS_Results(IsCracked, x_I, sigma_ct_I, sigma_s_eff_I),
                Calculation<double>.Success(0d));
        }

        Calculation<Area> A_II;
        Calculation<Length> x_II;
        Calculation<Length> x_tp_II;
        Calculation<AreaMomentOfInertia> I_II;
        var I_II_values = new List<Calculation<AreaMomentOfInertia>>();
        Calculation<Pressure> sigma_cc_II;
        var stresses = new List<Calculation<Pressure>>();
        var iteration = 0;
        // The loop repeats state II until alpha changes by at most 0.1 between passes, with at
        // most 21 passes because the counter is tested after the body. alpha changes only when
        // compression exceeds 0.45 fck under creep, so without that the loop runs once.
        double previousAlpha;
        do
        {
            iteration++;
            previousAlpha = alpha.Result;

            if (Precision.AlmostEqual(N_load.Kilonewtons, 0))
            {
                // For pure bending the neutral axis passes through the cracked centroid, so
                // x_tp_II is set equal to x_II.
                x_II = Get_x_II_OnlyBending(alpha, reinforcement);
                A_II = Get_A_II(x_II, alpha, reinforcement, oppositeReinforcement);
                x_tp_II = x_II;
                I_II = Get_I_II(x_II, x_tp_II, alpha, reinforcement, oppositeReinforcement);
                M_load = Calculation<Torque>.Success(M_short + M_long + N_load * (0.5 * Height - x_tp_II),
                    new Calculation<Torque>.LatexSymbol("M", "load"), x => x.ToUnitValue());
                M_shrk = Get_M_shrinkage(x_tp_II);
            }
            else
            {

                // The search bracket spans 1% to 99% of the height in millimetres, and Brent needs
                // the stress at the neutral axis to change sign between these limits; the
                // tolerance is 1e-3 mm with up to 100 iterations.
                double lowerLimit = 0.01 * Height.Result.Millimeters;
                double upperLimit = 0.99 * Height.Result.Millimeters;

                try
                {
                    x_II = Calculation<Length>.Custom(Brent.FindRoot(StressAtNeutralAxis, lowerLimit, upperLimit, 1e-3, 100).Millimeters(), "x" + "II".Sub(),
                        x => x.ToUnitValue(), "(Value obtained from numerical iteration.)");
                }
                catch (NonConvergenceException)
                {
                    // A failed root search is rethrown as InvalidOperationException, so callers
                    // receive no MathNet exception type.
                    throw new InvalidOperationException("Numerical iteration for neutral axis position (x_II) failed to converge. This may indicate an issue with the section geometry, loads, or shrinkage parameters.");
                }

                A_II = Get_A_II(x_II, alpha, reinforcement, oppositeReinforcement);
                x_tp_II = Get_xtp_II(x_II, A_II, alpha, reinforcement, oppositeReinforcement);
                I_II = Get_I_II(x_II, x_tp_II, alpha, reinforcement, oppositeReinforcement);
                M_load = Calculation<Torque>.Success(M_short + M_long + N_load * (0.5 * Height - x_tp_II),
                    new Calculation<Torque>.LatexSymbol("M", "load"), x => x.ToUnitValue());
                M_shrk = Get_M_shrinkage(x_tp_II);
            }

            // The inertia and compressive stress of each pass are kept, so that extremes over all
            // passes can be chosen after the loop.
            I_II_values.Add(I_II);
            sigma_cc_II = Get_sigma_c(N_load, N_shrk, M_load, M_shrk, Calculation<Length>.Success(-x_tp_II.Result, $"-{x_tp_II.Symbol}",
                "", "", x => x.ToUnitValue()), A_II, I_II, considerShrinkageInStressCalcs, "c,II");
            stresses.Add(sigma_cc_II);

            // Compression is negative, so -sigma_cc_II > 0.45 fck tests the compressive magnitude.
            // Example: fck 30 and -18 MPa give k_sigma 0.6, phi_nl = 1.2 · exp(1.5 · 0.15) ≈ 1.50
            // and alpha = 6.06 · 2.50 ≈ 15.2. phi_nl always starts from the linear phi, not from
            // the previous pass.
            var exceedsCompressiveStrengthLimit = -sigma_cc_II.Result > 0.45 * fck && phi.Result > 0;
            if (exceedsCompressiveStrengthLimit)
            {
                // Linear creep limit exceeded. We need to increase the effective creep factor.
                var k_sigma = Math.Min(1, -sigma_cc_II.Result / fck);

                var phi_eff_nonlinear = Calculation<double>.Success(phi * Math.Exp(1.5 * (k_sigma - 0.45)), "\\varphi" + "eff,nonlinear".Sub(),
                    $"{phi.Symbol} \\exp{{ 1.5 \\cdot \\left( k{"sigma".Sub()} - 0.45 \\right) }}",
                    $"{phi.ResStr} \\exp{{ 1.5 \\cdot \\left( {k_sigma.ToUnitValue().ToLaTeX(false)} - 0.45 \\right) }}",
                    x => x.ToUnitValue(), phi.LatexEquationLines);

                // Recalculate alpha_eff including the new non-linear creep factor
                alpha = Calculation<double>.Success(Es / Ecm * (1 + phi_eff_nonlinear.Result), "\\alpha" + "eff".Sub(),
                    $"\\alpha \\left(1+{phi_eff_nonlinear.Symbol}\\right)",
                    $"{(Es / Ecm).ToUnitValue().ToLaTeX(false)} \\left(1+{phi_eff_nonlinear.ResStr}\\right)", x => x.ToUnitValue(), phi.LatexEquationLines);

                // Falling back to the previous alpha also makes the loop condition see no change,
                // so the iteration stops.
                if (!alpha.Result.IsNumeric())
                {
                    // The effective creep factor was likely unreasonable or "infinite" leading to a division by zero.
                    alpha = (Calculation<double>)previousAlpha;
                }
            }
        } while (Math.Abs(previousAlpha - alpha.Result) > 0.1 && iteration <= 20);

        // Compression is negative, so MinBy of -stress picks the least compressive pass and MaxBy
        // the most compressive: of -18 and -15 MPa, min is -15 and max is -18. I_II_min is the
        // softest section and later gives the largest cracked curvature.
        var sigma_cc_II_min = stresses.MinBy(x => -x.Result);
        var sigma_cc_II_max = stresses.MaxBy(x => -x.Result);
        var I_II_min = I_II_values.MinBy(x => x.Result);
        var I_II_max = I_II_values.MaxBy(x => x.Result);

        // The cracked steel-level stress uses A_II and x_tp_II from the last pass but the largest
        // inertia over all passes.
        var sigma_s_II = Get_sigma_c(N_load, (Calculation<Force>)Force.Zero, M_load, M_shrk, Calculation<Length>.Success(d.Result - x_tp_II.Result, $"\\left({d.Symbol} - {x_tp_II.Symbol}\\right)",
            "", "", x => x.ToUnitValue()), A_II, I_II_max, considerShrinkageInStressCalcs, "t,II,zs");
        var sigma_s_eff_II_Value =
            considerShrinkageInStressCalcs
                ? MathHelper.Max(Pressure.Zero,
                    -Es * shrinkage + MathHelper.Min(alpha * sigma_s_II.Result, fyk))
                : MathHelper.Min(alpha * sigma_s_II.Result, fyk);
        var sigma_s_eff_II_latex =
            considerShrinkageInStressCalcs
                ? $"\\frac{{ -F{"cs".Sub()} }}{{ A{"s".Sub()} }} + {alpha.Symbol} \\cdot {sigma_s_II.Symbol}"
                : $"{alpha.Symbol} \\cdot {sigma_s_II.Symbol}";
        var sigma_s_eff_II_strLatex =
            considerShrinkageInStressCalcs
                ? $"-{(Es * shrinkage).ToUnitValue(1, 1).ToLaTeX(false)} + {alpha.ResStr} \\cdot {sigma_s_II.ResStr}"
                : $"{alpha.ResStr} \\cdot {sigma_s_II.ResStr}";
        var sigma_s_eff_II = Calculation<Pressure>.Success(sigma_s_eff_II_Value,
            $"\\sigma{"s,II,eff".Sub()}",
            sigma_s_eff_II_latex, sigma_s_eff_II_strLatex, x => x.ToUnitValue(1, 0),
            IsCracked.LatexEquationLines.Concat(sigma_s_II.LatexEquationLines).ToList());

        //Zeta determines the weighting between state 1 and state 2
        var M_cr_eff_Value = (sigma_cr.Result.Pascals * I_I.Result.MetersToTheFourth) / (Height.Result - x_tp_I.Result).Meters;
        var M_cr_eff = Calculation<Torque>.Success(M_cr_eff_Value.NewtonMeters(), $"M{"crack".Sub()}",
                $"{sigma_cr.Symbol} \\cdot \\frac{{ {I_I.Symbol} }}{{ {Height.Symbol} - {x_tp_I.Symbol} }}",
                $"{sigma_cr.ResStr} \\cdot \\frac{{ {I_I.ResStr} }}{{ {Height.ResStr} - {x_tp_I.ResStr} }}",
                x => x.ToUnitValue(),
                sigma_cr.LatexEquationLines, I_I.LatexEquationLines, x_tp_I.LatexEquationLines, Height.LatexEquationLines);

        // beta is 0.5 when creep is present and 1.0 otherwise, and only weights the zeta formula.
        var beta_1 = phi.Result > 0 ? 0.5 : 1d;
        
        // zeta is max(0, 1 - beta(M_cr / M_load)²) for cracked or forced-cracked sections and 0
        // otherwise; M_load here is the moment of the last state-II pass. Example: 55.8 / 100 kNm
        // with beta 0.5 gives 1 - 0.5 · 0.311 ≈ 0.84. A cracking moment close to or above M_load
        // drives zeta to the clamp at 0.
        var zeta = (IsCracked > 1 | considerSectionCracked
                       ? Calculation<double>.Success(
                           Math.Max(0, 1 - beta_1 * Math.Pow(M_cr_eff.Result / M_load.Result, 2)), "\\zeta",
                           $"1 - \\beta \\left( \\frac{{ {M_cr_eff.Symbol} }}{{ {M_load.Symbol} }} \\right)^2",
                           $"1 - {beta_1.RoundToDisplayStringLatex(1, 0)} \\left( \\frac{{ {M_cr_eff.ResStr} }}{{ {M_load.ResStr} }} \\right)^2",
                           x => x.ToUnitValue(0, 1), M_cr_eff.LatexEquationLines, M_load.LatexEquationLines)
                       : Calculation<double>.Success(0d)
                   );

        // The fully cracked load curvature uses I_II_min, the smallest inertia recorded over the
        // passes.
        var curvature_II_unchanged =
            Calculation<double>.Success((M_load.Result.NewtonMeters / (Ec_c_ef.Result.Pascals * I_II_min.Result.MetersToTheFourth)), "\\frac{ 1 }{ r" + "II,load".Sub() + " }",
                $"\\frac{{ {M_load.Symbol} }}{{ {Ec_c_ef.Symbol} \\cdot {I_II_min.Symbol} }}",
                $"\\frac{{ {M_load.ResStr} }}{{ {Ec_c_ef.ResStr} \\cdot {I_II_min.ResStr} }}", x => x.ToUnitValue(2,4),
                M_load.LatexEquationLines, Ec_c_ef.LatexEquationLines, I_II_min.LatexEquationLines);
        // Interpolated load curvature: zeta weights state II and 1 - zeta weights state I, e.g.
        // 0.84 of the cracked value plus 0.16 of the uncracked value.
        var curvature_tp_I = Calculation<double>.Success(zeta.Result * curvature_II_unchanged.Result + (1 - zeta.Result) * curvature_I.Result,
            "\\frac{ 1 }{ r" + "IIM,load".Sub() + " }",
            $"{zeta.Symbol} \\cdot {curvature_II_unchanged.Symbol} + \\left( 1 - {zeta.Symbol} \\right) \\cdot {curvature_I.Symbol}",
            $"{zeta.ResStr} \\cdot {curvature_II_unchanged.ResStr} + \\left( 1 - {zeta.ResStr} \\right) \\cdot {curvature_I.ResStr}",
            x => x.ToUnitValue(2,4), zeta.LatexEquationLines,
            curvature_II_unchanged.LatexEquationLines,
            curvature_I.LatexEquationLines);

        // Shrinkage curvature follows the same pattern: it is computed fully cracked with
        // I_II_min, then interpolated with zeta against the state-I shrinkage curvature.
        var curvature_tp_I_shrinkage = Calculation<double>.Success(M_shrk.Result.NewtonMeters / (Ec_c_ef.Result.Pascals *  I_II_min.Result.MetersToTheFourth),
            "\\frac{ 1 }{ r" + "II,shrinkage".Sub() + " }",
            $"\\frac{{ {M_shrk.Symbol} }}{{ {Ec_c_ef.Symbol} \\cdot {I_II_min.Symbol} }}",
            $"\\frac{{ {M_shrk.ResStr} }}{{ {Ec_c_ef.ResStr} \\cdot {I_II_min.ResStr} }}", x => x.ToUnitValue(2,4),
            M_shrk.LatexEquationLines, Ec_c_ef.LatexEquationLines, I_II_min.LatexEquationLines);
        var curvature_tp_II_shrinkage = Calculation<double>.Success(zeta.Result * curvature_tp_I_shrinkage.Result + (1 - zeta.Result) * curvature_I_shrk.Result,
            "\\frac{ 1 }{ r" + "IIM,shrinkage".Sub() + " }",
            $"{zeta.Symbol} \\cdot {curvature_tp_I_shrinkage.Symbol} + \\left( 1 - {zeta.Symbol} \\right) \\cdot {curvature_I_shrk.Symbol}",
            $"{zeta.ResStr} \\cdot {curvature_tp_I_shrinkage.ResStr} + \\left( 1 - {zeta.ResStr} \\right) \\cdot {curvature_I_shrk.ResStr}",
            x => x.ToUnitValue(2,4), zeta.LatexEquationLines,
            curvature_tp_I_shrinkage.LatexEquationLines,
            curvature_I_shrk.LatexEquationLines);

        // Fully cracked total, reported as the governing curvature for cracked sections instead of
        // the zeta-interpolated sum.
        var curvature_II = Calculation<double>.Success(curvature_II_unchanged.Result + curvature_tp_I_shrinkage.Result,
            "\\frac{ 1 }{ r" + "II".Sub() + " }",
            $"{curvature_II_unchanged.Symbol} + {curvature_tp_I_shrinkage.Symbol}",
            $"{curvature_II_unchanged.ResStr} + {curvature_tp_I_shrinkage.ResStr}", x => x.ToUnitValue(2,4),
            curvature_II_unchanged.LatexEquationLines,
            curvature_tp_I_shrinkage.LatexEquationLines);

        // For cracked sections the summary stores double.MaxValue in place of the ratio, together
        // with x_II, the most compressive state-II stress and the cracked steel stress.
        var sls_Results = IsCracked > 1 | considerSectionCracked
            ? new SLS_Results((Calculation<double>)double.MaxValue, x_II, sigma_cc_II_max, sigma_s_eff_II)
            : new SLS_Results(IsCracked, x_I, sigma_ct_I, sigma_s_eff_I);

        // The governing inertia and curvatures are chosen with considerSectionUncracked first,
        // then considerSectionCracked, then the crack ratio; the interpolated total and its load
        // and shrinkage parts are passed alongside.
        return new SLS_CrossSectionCalculation(IsCracked,
            x_I,
            x_II,
            considerSectionUncracked ? I_I : considerSectionCracked ? I_II_min : IsCracked > 1 ? I_II_min : I_I,
            sigma_ct_I,
            sigma_cc_II_max,
            sigma_cc_II_min,
            sigma_s_eff_I,
            sigma_s_eff_II,
            curvature_I,
            curvature_I_shrk,
            (Calculation<double>)(curvature_tp_I.Result + curvature_tp_II_shrinkage.Result),
            (double) curvature_tp_I,
            (double) curvature_tp_II_shrinkage,
            considerSectionUncracked ? curvature_I_total : considerSectionCracked ? curvature_II : IsCracked > 1 ? curvature_II : curvature_I_total,
            (double)(considerSectionUncracked ? curvature_I : considerSectionCracked ? curvature_II_unchanged : IsCracked > 1 ? curvature_II_unchanged : curvature_I),
            (double)(considerSectionUncracked ? curvature_I_shrk : considerSectionCracked ? curvature_tp_I_shrinkage : IsCracked > 1 ? curvature_tp_I_shrinkage : curvature_I_shrk),
            M_load + M_shrk,
            sls_Results,
            zeta);

        // Sums Es·As·shrinkage·lever over the main layers, with lever h - edge distance - x_tp,
        // and subtracts the same over the opposite layers, with lever x_tp - edge distance.
        // Example: h 500, x_tp 250, 1000 mm² at 50 mm on both sides and 0.0003 give 12 - 12 = 0
        // kNm; with 500 mm² opposite the result is 12 - 6 = 6 kNm. Results up to 0.1 kNm become
        // zero.
        Calculation<Torque> Get_M_shrinkage(Calculation<Length> x_tp)
        {
            var M_shrinkage = reinforcement.ReinforcementLayers.Sum(x =>
                {
                    var force = Es * x.Area * shrinkage.Result;
                    var z = Height.Result - x.DistanceToEdge - x_tp.Result;
                    return force.Kilonewtons * z.Meters;
                }).KilonewtonMeters()
                - oppositeReinforcement.ReinforcementLayers.Sum(x =>
                {
                    var force = Es * x.Area * shrinkage.Result;
                    var z = x_tp.Result - x.DistanceToEdge;
                    return force.Kilonewtons * z.Meters;
                }).KilonewtonMeters();

            if (M_shrinkage.Abs() <= 0.1.KilonewtonMeters())
                M_shrinkage = Torque.Zero;

            var latex = $"\\sum \\left( \\left(E{"s".Sub()} \\cdot A{"s,i".Sub()} \\cdot {shrinkage.Symbol}\\right) \\cdot z{"i".Sub()} \\right)";
            var strLatex = $"{M_shrinkage.ToUnitValue().ToLaTeX(true)}";

            // The report note depends on the inputs: no shrinkage, a moment small enough to be
            // zeroed, or a real unbalanced moment.
            Func<Torque, UnitValue> format = Precision.AlmostEqual(shrinkage.Result, 0)
                ? x => x.ToUnitValue(0, 1, "(No shrinkage)")
                : M_shrinkage.Abs() <= 0.1.KilonewtonMeters()
                    ? x => x.ToUnitValue(0, 1, "(Symmetrical reinforcement and cross section)")
                    : x => x.ToUnitValue(0, 1, "(Shrinkage with unsymmetrical reinforcement or cross section)");

            return Calculation<Torque>.Success(M_shrinkage, "M" + "shrinkage".Sub(), latex, strLatex, format);
        }

        // Objective for the Brent search: builds the cracked section for a trial depth and returns
        // the stress in MPa at that depth (z = x - x_tp), which is zero when the trial depth is a
        // consistent neutral axis. It reads the current alpha, so passes after a creep update
        // search with the new ratio.
        double StressAtNeutralAxis(double x_mm)
        {
            var x_iter = Calculation<Length>.Custom(x_mm.Millimeters(), "x" + "II".Sub(), x => x.ToUnitValue(), "(Iteration)");
            var A = Get_A_II(x_iter, alpha, reinforcement, oppositeReinforcement);
            var x_tp = Get_xtp_II(x_iter, A, alpha, reinforcement, oppositeReinforcement);
            var I = Get_I_II(x_iter, x_tp, alpha, reinforcement, oppositeReinforcement);
            var M = Calculation<Torque>.Success(M_short + M_long + N_load * (0.5 * Height - x_tp),
                new Calculation<Torque>.LatexSymbol("M", "load"), x => x.ToUnitValue());
            var M_shrinkage = Get_M_shrinkage(x_tp);
            var z = x_iter.Result - x_tp.Result;

            // Applies the same stress formula as Get_sigma_c, evaluated directly without building
            // a Calculation for the stress.
            var normalStress = N_load / A.Result + (considerShrinkageInStressCalcs ? N_shrk.Result / A.Result : Pressure.Zero);
            var bendingStress = considerShrinkageInStressCalcs
                ? ((M + M_shrinkage).NewtonMeters / I.Result.MetersToTheFourth * z.Meters).Pascals()
                : (M.Result.NewtonMeters / I.Result.MetersToTheFourth * z.Meters).Pascals();
            return (normalStress + bendingStress).Megapascals;
        }
    }

    /// <summary>
    /// The effective tension height is the least of 2.5(h - effective height), (h - x)/3 and h/2,
    /// with the x term dropped for pure tension or a null x. Example: h 500, effective height 450
    /// and x 150 give min(125, 116.7, 250) = 116.7 mm, or 125 mm under pure tension. The
    /// shape-specific overload turns that height into an area.
    /// </summary>
    public Calculation<Area> Get_Ac_ef(
        Calculation<Length> x,
        CrossSectionReinforcement reinforcement,
        bool considerPureTension = false)
    {
        var d = Height;
        var z = reinforcement.EffectiveHeight;
        var hc_eff = considerPureTension || x == null
            ? Calculation<Length>.Success(new[] { 2.5 * (d - z.Result), d.Result / 2 }.Min(),
                "h" + "c,eff".Sub(), $"\\min \\left\\{{ 2.5 \\cdot \\left({d.Symbol}-{z.Symbol}\\right) ; \\frac{{ {d.Symbol} }}{{ 2 }} \\right\\}}",
                $"\\min \\left\\{{ 2.5 \\cdot \\left({d.ResStr}-{z.ResStr}\\right) ; \\frac{{ {d.ResStr} }}{{ 2 }} \\right\\}}", l => l.ToUnitValue(1, 0))
            : Calculation<Length>.Success(new[] { 2.5 * (d - z.Result), (d - x.Result) / 3, d.Result / 2 }.Min(),
                "h" + "c,eff".Sub(),
                $"\\min \\left\\{{ 2.5 \\cdot \\left({d.Symbol}-{z.Symbol}\\right) ; \\frac{{ {d.Symbol}-{x.Symbol} }}{{ 3 }} ; \\frac{{ {d.Symbol} }}{{ 2 }} \\right\\}}",
                $"\\min \\left\\{{ 2.5 \\cdot \\left({d.ResStr}-{z.ResStr}\\right) ; \\frac{{ {d.ResStr}-{x.ResStr} }}{{ 3 }} ; \\frac{{ {d.ResStr} }}{{ 2 }} \\right\\}}", l => l.ToUnitValue(1, 0));
        return Get_Ac_ef(hc_eff);
    }

    /// <summary>
    /// Linear interpolation of the zero-stress point between the two edge stresses, capped at the
    /// full height; equal stresses give h/2. Example: -5 and +3 MPa give 5/8 · h = 0.625h from the
    /// face of the first stress.
    /// </summary>
    public Calculation<Length> Get_x_I(Pressure sigma_cc, Pressure sigma_ct)
    {
        return (Calculation<Length>)(sigma_cc.AboutEqual(sigma_ct) ? 0.5 * Height.Result : Math.Min(1, sigma_cc / (sigma_cc - sigma_ct)) * Height.Result);
    }

    /// <summary>
    /// Under pure bending the state-I neutral axis is the transformed centroid, so this composes
    /// the area call with the centroid call.
    /// </summary>
    Calculation<Length> Get_x_I_OnlyBending(     Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
    {
        return Get_xtp_I(Get_A_I(alpha, reinforcement, oppositeReinforcement), alpha, reinforcement, oppositeReinforcement);
    }

    /// <summary>
    /// Stress at lever z is N/A, plus N_shrk/A and M_shrk·z/I when shrinkage counts, plus
    /// M_load·z/I, returned in MPa. Example: 100 kN over 0.2 m² is 0.5 MPa and 100 kNm over 5·10⁻³
    /// m⁴ at 0.26 m is 5.2 MPa, for a total of 5.7 MPa.
    /// </summary>
    public Calculation<Pressure> Get_sigma_c(Force N_load, Calculation<Force> N_shrk, Calculation<Torque> M_load, Calculation<Torque> M_shrk,
        Calculation<Length> z, Calculation<Area> A, Calculation<AreaMomentOfInertia> I, bool considerShrinkageInStressCalcs, string concreteSubscript = "")
    {

        var normalForceStress = N_load / A.Result;
        var shrinkageStress   = (considerShrinkageInStressCalcs) ? N_shrk.Result / A.Result : Pressure.Zero;
        var bendingStress     = (considerShrinkageInStressCalcs) ? ((M_load + M_shrk).NewtonMeters / I.Result.MetersToTheFourth * z.Result.Meters).Pascals() : (M_load.Result.NewtonMeters / I.Result.MetersToTheFourth * z.Result.Meters).Pascals(); 

        var ret = (normalForceStress + shrinkageStress + bendingStress).ToUnit(PressureUnit.Megapascal);

        var symbol = "\\sigma" + ("c," + concreteSubscript).Sub();

        // The report text drops the N term when |N| ≤ 0.1 N and the shrinkage term when it is off
        // or about zero, though the numeric result still includes N/A.
        var hasNormalForce = !(N_load.Abs() <= 0.1.Newtons());
        var hasShrinkageForce = considerShrinkageInStressCalcs && !N_shrk.Result.AboutEqual(Force.Zero);

        var latex = (hasNormalForce ? "\\frac{ N }{ " + A.Symbol + " } + " : "")
                    + (hasShrinkageForce ? $"\\frac{{ {(N_shrk.Result < Force.Zero ? "-" : "")}F{"cs".Sub()} }}{{ {A.Symbol} }} + " : "")
                    + (considerShrinkageInStressCalcs ? $"\\frac{{ {M_load.Symbol} + {M_shrk.Symbol} }}{{ {I.Symbol} }} \\cdot {z.Symbol}" : $"\\frac{{ {M_load.Symbol} }}{{ {I.Symbol} }} \\cdot {z.Symbol}");

        var strLatex = (hasNormalForce ? $"\\frac{{ {N_load.ToUnitValue().ToLaTeX(false)} }}{{ {A.ResStr} }} + " : "")
                       + (hasShrinkageForce ? $"\\frac{{ {N_shrk.Result.ToUnitValue().ToLaTeX(false)} }}{{ {A.ResStr} }} + " : "")
                       + (considerShrinkageInStressCalcs ? $"\\frac{{ {M_load.ResStr} + {M_shrk.ResStr} }}{{ {I.ResStr} }} \\cdot {z.ResStr}" : $"\\frac{{ {M_load.ResStr} }}{{ {I.ResStr} }} \\cdot {z.ResStr}");

        List<LatexEquationLine> equationLines;
        // With shrinkage, the derivations of I, the shrinkage force and the shrinkage moment are
        // listed; for subscripts containing II, the area line is added too.
        if (considerShrinkageInStressCalcs)
            equationLines = concreteSubscript.Contains("II")
                ? I.LatexEquationLines.Append(A.LatexEquationLine).Concat(N_shrk.LatexEquationLines).Concat(M_shrk.LatexEquationLines).ToList()
                : I.LatexEquationLines.Concat(N_shrk.LatexEquationLines).Concat(M_shrk.LatexEquationLines).ToList();
        else
            equationLines = I.LatexEquationLines.ToList();

        return Calculation<Pressure>.Success(ret, symbol, latex, strLatex, x => x.ToUnitValue(2, 0),
            equationLines);
    }
    /// <summary>
    /// Bending-only variant: the stress is (M_load + M_shrinkage)·z/I, labelled with a ct
    /// subscript. The shrinkage moment is always included in the value, but its derivation is
    /// listed only when it exceeds 0.1 kNm.
    /// </summary>
    Calculation<Pressure> Get_sigma_c(Calculation<Torque> M_load,Calculation<Torque> M_shrinkage,  Calculation<Length> z, Calculation<AreaMomentOfInertia> I, string concreteSubscript = "")
    {
        var bendingStress = ((M_load + M_shrinkage).NewtonMeters / I.Result.MetersToTheFourth * z.Result.Meters).Pascals();

        var ret = bendingStress.ToUnit(PressureUnit.Megapascal);

        var symbol = "\\sigma" + ("ct," + concreteSubscript).Sub();
        var latex = $"\\frac{{ {M_load.Symbol} + {M_shrinkage.Symbol} }}{{ {I.Symbol} }} {z.Symbol}";
        var strLatex = $"\\frac{{ {M_load.ResStr} + {M_shrinkage.ResStr} }}{{ {I.ResStr} }} {z.ResStr}";


        return Calculation<Pressure>.Success(ret, symbol, latex, strLatex, x => x.ToUnitValue(2, 0),
            M_shrinkage.Result.Abs() <= 0.1.KilonewtonMeters()
                ? I.LatexEquationLines.ToArray()
                : I.LatexEquationLines.Concat(M_shrinkage.LatexEquationLines).ToArray());
    }}
