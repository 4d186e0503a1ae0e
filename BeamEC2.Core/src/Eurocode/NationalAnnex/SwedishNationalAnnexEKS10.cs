/*
 * Swedish national annex rules for EKS 10, built on GeneralNationalAnnex and reached through a
 * single lazily created instance. It supplies security class factors and the partial load factors
 * for the EQU, 6.10a and 6.10b expressions, each scaled by the factor from GetSecurityClassFactor.
 * Cover and crack-width limits are looked up through the exposure-class rule object. It also gives
 * Swedish values for minimum shear reinforcement ratio, the s_b_max spacing limit and crack
 * stress. Results shown in reports are wrapped in Calculation objects that carry LaTeX symbols and
 * substituted values, and EKS 11 and EKS 12 derive from this class.
 */
using System;
using System.Collections.Generic;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class SwedishNationalAnnexEKS10 : GeneralNationalAnnex
{
    /// <summary>
    /// Each access returns the same instance, created on first use by the Lazy below; the derived
    /// annexes hide this property with their own singletons.
    /// </summary>
    public static SwedishNationalAnnexEKS10 Instance => lazy.Value;

    private static readonly Lazy<SwedishNationalAnnexEKS10> lazy = new(() => new SwedishNationalAnnexEKS10());

    public override string Name { get; } = "Swedish EKS 10";
    /// <summary>
    /// Security classes drive the load factors for this annex, while reliability and structural
    /// classes are switched off.
    /// </summary>
    public override bool IsSecurityClassUsed { get; } = true;
    public override bool IsReliabilityClassUsed => false;
    public override bool IsStructuralClassUsed => false;

    public virtual string TableReference(string table)
    {
        // Drops the "Swedish " prefix, so a reference reads, for example, "EKS 10, Table D-1".
        return $"{Name.Replace("Swedish ", "")}, {table}";
    }

    public override double GetSecurityClassFactor(SecurityClass securityClass)
    {
        // Class One scales load factors down by 0.83 and class Two by 0.91, class Three leaves
        // them unchanged, and any other enum value throws ArgumentException.
        return securityClass switch
        {
            SecurityClass.One => 0.83,
            SecurityClass.Two => 0.91,
            SecurityClass.Three => 1,
            _ => throw new ArgumentException(nameof(securityClass))
        };
    }


    public override string PsiFactorsImagePath { get; } = "/Resources/Images/Eurocode/EKS/Tabell B-1.png";

    /// <summary>
    /// Characteristic yield strength is capped at 500 MPa for this annex.
    /// </summary>
    public override Pressure fyk_max { get; } = 500.Megapascals();

    public override double chp72_k_3 { get; } = 1;

    public override LoadFactorPair Get610EQU(LoadCase loadCase, double securityClassFactor,
        LoadCase? mainVariableLoadCase = null)
    {
        // Permanent loads get 1.1·γd and 0.9. A variable load gets 1.5·γd when it equals
        // mainVariableLoadCase and 1.5·ψ0·γd otherwise, with 0 as the second factor. When
        // mainVariableLoadCase is left null, every variable load takes the ψ0 arm. In class Two a
        // permanent load gets 1.1·0.91 = 1.001.
        return loadCase.Duration == LoadCaseDuration.Permanent
            ? (loadCase, 1.1 * securityClassFactor, 0.9)
            : (loadCase == mainVariableLoadCase,
                1.5 * securityClassFactor) switch
            {
                (true, _) => (loadCase, 1.5 * securityClassFactor, 0),
                (_, _) => (loadCase, 1.5 * loadCase.Psi0 * securityClassFactor, 0)
            };
    }

    public override LoadFactorPair Get610aSTR(LoadCase loadCase, double securityClassFactor)
    {
        // Expression 6.10a has no leading variable action, so every variable load is reduced by
        // ψ0, while permanent loads take 1.35·γd with 1 as the second factor.
        return loadCase.Duration == LoadCaseDuration.Permanent
            ? (loadCase, 1.35 * securityClassFactor, 1)
            : (loadCase, 1.5 * loadCase.Psi0 * securityClassFactor, 0);
    }

    public override LoadFactorPair Get610bSTR(LoadCase loadCase, double securityClassFactor,
        LoadCase? mainVariableLoadCase = null)
    {
        // The permanent factor 0.89·1.35 = 1.2015 is scaled by γd, giving about 1.093 in class
        // Two; variable loads follow the same leading and accompanying rule as Get610EQU.
        return loadCase.Duration == LoadCaseDuration.Permanent
            ? (loadCase, 0.89 * 1.35 * securityClassFactor, 1)
            : (loadCase == mainVariableLoadCase, 1.5 * securityClassFactor) switch
            {
                (true, _) => (loadCase, 1.5 * securityClassFactor, 0),
                (_, _) => (loadCase, 1.5 * loadCase.Psi0 * securityClassFactor, 0)
            };
    }

    protected override IEnumerable<LoadCase> LoadCasesLeadingAccidentalAtPsi1(
        IReadOnlyCollection<LoadCase> variableLoadCases)
    {
        // All variable load cases are returned unchanged, with no filtering by duration.
        return variableLoadCases;
    }

    // Due to Table D-1.
    public override Calculation<Length> c_min_dur(ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        var lifeClass = exposureClassParameters.LifeClass;
        var vct = exposureClassParameters.MaxVctEkv;

        // The clinker share is fixed at PCKlinker.Atleast80 here whatever the input parameters
        // hold; EKS 12 reads it from the parameters instead.
        var res = exposureClassParameters.ExposureClassRule(exposureClass)
            .c_min_dur(lifeClass, PCKlinker.Atleast80, vct);

        // The description names the table, exposure class, life class and vct value used for the
        // lookup.
        return Calculation<Length>.Custom(res, $"c{StringMixins.Sub("min,dur")}", x => x.ToUnitValue(),
            $"({TableReference("Table D-1")}: {exposureClass}, {lifeClass}, vct={vct.ToUnitValue(2, 0).ToLaTeX(false)})");
    }

    public override Length? w_max(ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        var exposureClassRules = exposureClassParameters.ExposureClassRule(exposureClass);
        // The limit depends on life class and the Korrosionskanslig flag, and the nullable result
        // is passed through unchanged.
        return exposureClassRules.GetMaximumCrackWidth(exposureClassParameters.LifeClass,
            exposureClassParameters.Korrosionskanslig);
    }

    public override Calculation<double> chp732_k(Calculation<Length> height)
    {
        // The breakpoints give k = 0.9 up to 200 mm and 0.5 from 680 mm, linear in between, and
        // the 1e99 end point keeps k at 0.5 for any larger height. For 440 mm, k = 0.9 −
        // 0.4·(240/480) = 0.7.
        var kInterpolate = Interpolate.Linear(new double[] { 0, 200, 680, 1e99 }, new double[] { 0.9, 0.9, 0.5, 0.5 });
        return Calculation<double>.Custom(kInterpolate.Interpolate(height.Result.Millimeters),
            "k", x => x.ToUnitValue(1), $"(Interpolation with }} {height.Symbol}={height.ResStr}\\text{{, Swedish NA)");
    }

    public double CrackSafetyFactor(ConcreteExposureClass exposureClass, ExposureClassInputParameters exposureClassParameters)
    {
        // The factor comes from the exposure-class rule for the chosen life class, and CrackStress
        // divides by such a factor.
        return exposureClassParameters.ExposureClassRule(exposureClass).GetCrackSafetyFactor(exposureClassParameters.LifeClass);
    }

    public override double chp734_k_3(Length phi, Length c)
    {
        // Dividing two lengths yields a plain ratio; φ = 16 mm and c = 40 mm give 7·16/40 = 2.8.
        return 7.0 * phi / c;
    }

    public override Area A_s_max(Area A_c)
    {
        // The largest area means no upper limit on longitudinal reinforcement is applied.
        return Area.FromSquareMeters(double.MaxValue);
    }

    public override Calculation<double> rho_w_min(Pressure fck, Pressure fyk, FireResistanceClass fireResistanceClass)
    {
        // Fire resistance classes R0 and R15 return a zero ratio with a report line saying no
        // minimum is required; every other class uses the formula below.
        if (fireResistanceClass == FireResistanceClass.R0 || fireResistanceClass == FireResistanceClass.R15)
        {
            var res = 0.0;
            var symbol = @$"\rho{StringMixins.Sub("w,min")}";
            var idText = @$"0";
            var resText = @$"0";
            // The ratio is displayed in per mille by multiplying by 1000.
            Func<double, UnitValue> resUnit = x => (x * 1000).ToUnitValue( "\\text{‰}", 1, 2);

            return Calculation<double>.Success(res, symbol, idText, resText, resUnit,
                new Equation<LatexEquationLine>(
                    LatexEquationLine.Custom("\\text{Fire resistance class}", new UnitValue(0, fireResistanceClass.ToString(), ""), ""),
                     LatexEquationLine.Custom(@$"\rho{StringMixins.Sub("w,min")}",
                        0.0.ToUnitValue("\\text{‰}", 1, 2), $"No minimum reinforcement required for {fireResistanceClass}")
                ));
        }

        // Both strengths are taken in MPa, so fck = 30 and fyk = 500 give 0.08·√30/500 ≈ 0.000876,
        // shown as about 0.88‰.
        var min = 0.08 * Math.Sqrt(fck.Megapascals) / (fyk.Megapascals);

        var resSymbol = @$"\rho{StringMixins.Sub("w,min")}";
        var id = @$"0.08 \cdot \frac{{\sqrt{{f{StringMixins.Sub("ck")}}}}}{{f{StringMixins.Sub("yk")}}}";
        var resStr =
            @$"0.08 \cdot \frac{{\sqrt{{{fck.ToUnitValue<PressureUnit>(1, 0).ToLaTeX(false)}}}}}{{{fyk.ToUnitValue<PressureUnit>(1, 0).ToLaTeX(false)}}}";

        return Calculation<double>.Success(min, resSymbol, id, resStr, x => (x * 1000).ToUnitValue( "\\text{‰}", 1, 2),
            new Equation<LatexEquationLine>(
                LatexEquationLine.Custom(@$"f{StringMixins.Sub("ck")}", fck.ToUnitValue<PressureUnit>(0), ""),
                LatexEquationLine.Custom(@$"f{StringMixins.Sub("yk")}", fyk.ToUnitValue<PressureUnit>(0), "")
            ));
    }

    public override Length s_b_max(Length d)
    {
        // For d = 400 mm the limit is 300 mm.
        return 0.75 * d;
    }

    public override Calculation<Pressure> CrackStress(Pressure fctm, Pressure fctk005, double crackSafetyFactor)
    {
        // The result is fctk0,05 divided by the crack safety factor ζ; 2.0 MPa with ζ = 1.5 gives
        // about 1.33 MPa.
        return Calculation<Pressure>.Success(fctk005 / crackSafetyFactor,
            @$"\frac{{ f{StringMixins.Sub("ctk0,05")} }}{{ \zeta }}",
            @$"\frac{{ f{StringMixins.Sub("ctk0,05")} }}{{ \zeta }}",
            @$"\frac{{ {fctk005.ToUnitValue<PressureUnit>()} }}{{ {crackSafetyFactor.ToUnitValue()} }}",
            x => x.ToUnitValue<PressureUnit>());
    }
}
