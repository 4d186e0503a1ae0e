/*
 * Supplies the Norwegian 2018 national annex values to the general Eurocode 2 design flow by
 * overriding the annex base class. Callers reach it through the shared Instance and ask it for
 * load factors per load case, minimum durability cover, shear and stirrup limits, bar spacing
 * limits and fixed coefficients. Cover and the minimum stirrup ratio come back as Calculation
 * objects that carry report text alongside the value, while the other members return plain numbers
 * or lengths.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.Types;
using BeamEC2.Core.Material.Reinforcement.Detailing.Types;
using BeamEC2.Core.Material.Reinforcement.Types;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Core.Eurocode.NationalAnnex;

public class NorwegianNationalAnnex2018 : GeneralNationalAnnex
{
    /// <summary>
    /// Lazy creates the single annex object on the first read of Instance and returns that same
    /// object on every later read.
    /// </summary>
    private static readonly Lazy<NorwegianNationalAnnex2018> lazy = new(() => new NorwegianNationalAnnex2018());

    public static NorwegianNationalAnnex2018 Instance => lazy.Value;
    public override string Name { get; } = "Norwegian 2018";
    public override bool IsReliabilityClassUsed => true;

    /// <summary>
    /// Reliability class One scales by 0.9 and classes Two to Four by 1; any other enum value
    /// throws.
    /// </summary>
    public override double GetReliabilityClassFactor(ReliabilityClass reliabilityClass) =>
        reliabilityClass switch
        {
            ReliabilityClass.One => 0.9,
            ReliabilityClass.Two => 1,
            ReliabilityClass.Three => 1,
            ReliabilityClass.Four => 1,
            _ => throw new ArgumentException(nameof(reliabilityClass))
        };

    /// <summary>
    /// Permanent loads get 1.2 and 0.9 without the security factor. The main variable load gets 1.5
    /// times the security factor, and other variable loads are also scaled by Psi0: with a factor
    /// of 1.1 and Psi0 0.7 that gives 1.1 × 1.5 × 0.7 = 1.155.
    /// </summary>
    public override LoadFactorPair Get610EQU(LoadCase loadCase, double securityClassFactor, LoadCase? mainVariableLoadCase = null) =>
        loadCase.Duration == LoadCaseDuration.Permanent ? (loadCase, 1.2, 0.9) :
        loadCase == mainVariableLoadCase            ? (loadCase, securityClassFactor * 1.5, 0) :
                                                      (loadCase, securityClassFactor * 1.5 * loadCase.Psi0, 0);

    /// <summary>
    /// Unlike 6.10b there is no main variable load here, so every variable load is reduced by Psi0,
    /// while permanent loads take 1.35.
    /// </summary>
    public override LoadFactorPair Get610aSTR(LoadCase loadCase, double securityClassFactor) =>
        loadCase.Duration == LoadCaseDuration.Permanent ? (loadCase, 1.35, 1) :
                                                      (loadCase, securityClassFactor * 1.5 * loadCase.Psi0, 0);

    public override LoadFactorPair Get610bSTR(LoadCase loadCase, double securityClassFactor, LoadCase? mainVariableLoadCase = null) =>
        loadCase.Duration == LoadCaseDuration.Permanent ? (loadCase, 1.2, 1) :
        loadCase == mainVariableLoadCase            ? (loadCase, securityClassFactor * 1.5, 0) :
                                                      (loadCase, securityClassFactor * 1.5 * loadCase.Psi0, 0);

    /// <summary>
    /// Only variable load cases of type wind lead an accidental combination at Psi1.
    /// </summary>
    protected override IEnumerable<LoadCase> LoadCasesLeadingAccidentalAtPsi1(IReadOnlyCollection<LoadCase> variableLoadCases) => variableLoadCases.Where(x => x.Type == LoadCaseType.Windload);

    /// <summary>
    /// The minimum cover starts at zero and stays there for X0, for any exposure class not listed
    /// and for any life class other than L50 or L100. Each class step is 10 mm larger for L100 than
    /// for L50, so XC3 gives 25 mm at L50 and 35 mm at L100.
    /// </summary>
    public override Calculation<Length> c_min_dur(ConcreteExposureClass exposureClass, ExposureClassInputParameters exposureClassParameters)
    {
        var min = Length.Zero;
        switch (exposureClassParameters.LifeClass)
        {
            case ConcreteLifeClass.L50:
                switch (exposureClass)
                {
                    case ConcreteExposureClass.X0:
                        break;
                    case ConcreteExposureClass.XC1:
                        min = 15.Millimeters();
                        break;
                    case ConcreteExposureClass.XC2:
                    case ConcreteExposureClass.XC3:
                    case ConcreteExposureClass.XC4:
                        min = 25.Millimeters();
                        break;
                    case ConcreteExposureClass.XD1:
                    case ConcreteExposureClass.XD2:
                    case ConcreteExposureClass.XS1:
                    case ConcreteExposureClass.XS2:
                        min = 40.Millimeters();
                        break;
                    case ConcreteExposureClass.XD3:
                    case ConcreteExposureClass.XS3:
                        min = 50.Millimeters();
                        break;
                }

                break;
            case ConcreteLifeClass.L100:
                switch (exposureClass)
                {
                    case ConcreteExposureClass.X0:
                        break;
                    case ConcreteExposureClass.XC1:
                        min = 25.Millimeters();
                        break;
                    case ConcreteExposureClass.XC2:
                    case ConcreteExposureClass.XC3:
                    case ConcreteExposureClass.XC4:
                        min = 35.Millimeters();
                        break;
                    case ConcreteExposureClass.XD1:
                    case ConcreteExposureClass.XD2:
                    case ConcreteExposureClass.XS1:
                    case ConcreteExposureClass.XS2:
                        min = 50.Millimeters();
                        break;
                    case ConcreteExposureClass.XD3:
                    case ConcreteExposureClass.XS3:
                        min = 60.Millimeters();
                        break;
                }

                break;
        }

        // The table reference and the chosen classes go into the report text so the printed value
        // can be traced back to them.
        return Calculation<Length>.Custom(min, $"c{"min,dur".Sub()}", x => x.ToUnitValue(), $"Norwegian Annex Table NA.4.4N: {exposureClass}, {exposureClassParameters.LifeClass}");
    }

    /// <summary>
    /// The higher coefficient applies only when the aggregate is at least 16 mm and the other
    /// requirements are met. With gamma_c 1.5 this gives 0.12 instead of 0.10.
    /// </summary>
    public override double C_Rd_c(double gamma_c, Length aggregateSize, bool meetsOtherRequirements) =>
        (aggregateSize.AboutEqualOrGreater(16.Millimeters()) && meetsOtherRequirements) ? 0.18 / gamma_c :
                                                                                           0.15 / gamma_c;

    /// <summary>
    /// fck is capped at 65 MPa before the root. For k = 2 and fck = 35 MPa: 0.035 × 2.828 × 5.916 ≈
    /// 0.586.
    /// </summary>
    public override double v_min(double k, Pressure fck) => 0.035 * Math.Pow(k, 1.5) * Math.Sqrt(Math.Min(65, fck.Megapascals));

    public override double v_1(Pressure fck, Pressure tensionInShearReinforcement, Pressure fyk)
    {
        // At or above 0.8 fyk the general strength reduction factor from v is used; the fixed values
        // that follow apply only when the stirrups are stressed below 0.8 fyk.
        if (tensionInShearReinforcement >= 0.8 * fyk)
            return v(fck);
        // For example, fck 70 MPa gives 0.9 − 0.35 = 0.55, and from 80 MPa upward the floor of 0.5
        // applies.
        return fck.Megapascals <= 60 ? 0.6 : Math.Max(0.5, 0.9 - fck.Megapascals / 200);
    }

    public override Calculation<double> rho_w_min(Pressure fck, Pressure fyk, FireResistanceClass fireResistanceClass)
    {
        // For fck 30 MPa and fyk 500 MPa: 0.1 × 5.477 / 500 ≈ 0.0011, which the formatter shows as
        // about 1.10 ‰.
        var value = 0.1 * Math.Sqrt(fck.Megapascals) / fyk.Megapascals;
        var name = $"\\rho{"w,min".Sub()}";
        var nominalFormula = $"0.1 \\cdot \\frac{{\\sqrt{{f{"ck".Sub()}}}}}{{f{"yk".Sub()}}}";
        var substitutedFormula =
            $"0.1 \\cdot \\frac{{\\sqrt{{{fck.ToUnitValue().ToLaTeX(false)}}}}}{{{fyk.ToUnitValue().ToLaTeX(false)}}}";
        return Calculation<double>.Success(value,
            name,
            nominalFormula,
            substitutedFormula,
            x => (x * 1000).ToUnitValue("\\text{‰}"),
            new LatexEquationLine[]{BeamEC2.Core.Reporting.LatexEquationLine.Custom($"f{"ck".Sub()}", fck.ToUnitValue(0, 1, ""), ""), BeamEC2.Core.Reporting.LatexEquationLine.Custom($"f{"yk".Sub()}", fyk.ToUnitValue(0, 1, ""), ""), });
    }

    /// <summary>
    /// Longitudinal and transverse stirrup spacing share the same 0.6 d limit, so d = 500 mm allows
    /// 300 mm.
    /// </summary>
    public override Length s_l_max(Length d) => 0.6 * d;
    public override Length s_b_max(Length d) => 0.6 * d;
    /// <summary>
    /// The limit is d, capped at 600 mm.
    /// </summary>
    public override Length s_t_max(Length d) => BeamEC2.Utilities.Helpers.MathHelper.Min(d, 600.Millimeters());
    /// <summary>
    /// Slab spacing is twice the height, capped at 400 mm, so a 250 mm slab is limited to 400 mm
    /// rather than 500 mm.
    /// </summary>
    public override Length s_max_slabs(Length h) => BeamEC2.Utilities.Helpers.MathHelper.Min(2.0 * h, 400.Millimeters());

    public override string PsiFactorsImagePath { get; } = @"/Resources/Images/Eurocode/Norwegian/Tabell NA.A1.1.png";

    public override double alpha_cc { get; } = 0.85;
    public override double alpha_ct { get; } = 0.85;

    public override double cotTheta_f_max_c { get; } = 2.5;

    public override double chp82_k1_bar { get; } = 2;

    public override double chp82_k1_layer { get; } = 1.5;
}
