using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The cracking criterion as it resolved in one case – the M·y / I formula
/// over an uncracked response, or a recorded value over the field – each
/// pinned to the symbol or symbols that carry it, so the derivation tree can
/// read its operands.
/// </summary>
public static class EC2CrackingStressCalculator
{
    public const double AgreementToleranceRel = 1e-4;
    private const double EligibilityToleranceKN = 1e-3;
    private const double EligibilityToleranceKNm = 1e-3;

    /// <summary>
    /// This note goes on every fallback to the recorded peak, so each fallback reads the same in
    /// the report.
    /// </summary>
    private const string FieldReadNote =
        "Obtained numerically from the uncracked elastic stress field (peak across SLS combinations).";

    /// <summary>
    /// A basis's <b>σ_ct,max</b> and <b>f_ct,eff</b> as the cracking check
    /// reads them. <paramref name="Root"/> is η_crack = σ_ct,max / f_ct,eff.
    /// <paramref name="SigmaCtMax"/> and <paramref name="FCtEffStep"/> are
    /// the numerator and denominator of that ratio.
    /// </summary>
    public sealed record CrackingTree(
        Expr Root,
        CalcValue<Pressure> SigmaCtMax,
        StepExpr FCtEffStep
    );

    /// <summary>
    /// The effective tensile strength the cracking check compares against:
    /// the criterion for the median form, or f_ctk,0.05 with the crack safety
    /// factor ζ and where that factor came from.
    /// </summary>
    public sealed record EffectiveTensileStrength(
        CrackingStressForm Form,
        Pressure Criterion,
        Pressure Fctk005,
        double Zeta,
        CrackSafetyFactorReading ZetaSource
    );

    /// <summary>
    /// Builds the tree above. <paramref name="E_cm"/> is the concrete's
    /// modulus, against which the section's transformed second moment of area
    /// is taken on the uncracked-field path.
    /// </summary>
    public static CrackingTree Build(
        ConcreteSection section,
        CrackingStressBasis basis,
        EffectiveTensileStrength fCtEff,
        Pressure E_cm,
        CrackingVerdict verdict,
        string governingLoadCaseName
    )
    {
        var sigmaCtMax = BuildSigmaCtMaxStep(section, basis, E_cm);
        // A staged basis owns the slab or the topping, depending on where the peak tension lies.
        // Every other basis takes the section as a whole.
        var fCtEffStep = BuildFCtEffStep(
            fCtEff,
            basis switch
            {
                CrackingStressBasis.Staged { InTheTopping: true } =>
                    new OwningConcrete.Topping(),
                CrackingStressBasis.Staged => new OwningConcrete.Slab(),
                CrackingStressBasis.UncrackedFieldMax
                or CrackingStressBasis.AlreadyCracked
                or CrackingStressBasis.WithheldBiaxial
                or CrackingStressBasis.CrackedInEarlierStage => new OwningConcrete.TheSection(),
            }
        );
        // The annotation reports the verdict, not the ratio. A verdict type with no arm here
        // throws SwitchExpressionException.
        return new CrackingTree(
            Expr.Step("η_crack", sigmaCtMax / fCtEffStep, "", UnitConversion.Dimensionless, 1, 1) with
            {
                Annotation = verdict switch
                {
                    CrackingVerdict.Cracked => CrackWidthCopy.CrackedUnderSlsHistory(
                        governingLoadCaseName
                    ),
                    CrackingVerdict.Uncracked => "Uncracked under all SLS combinations",
                    CrackingVerdict.NotEstablished notEstablished =>
                        CrackWidthCopy.CrackingNotEstablished(notEstablished),
                },
            },
            sigmaCtMax.AsCalcValue<Pressure>(),
            fCtEffStep
        );
    }

    /// <summary>
    /// σ_ct,max as a step for the derivation tree – a leaf carrying the
    /// recorded numeric value or the M·y / I formula over the uncracked
    /// field's peak, or the staged stress sum.
    /// </summary>
    /// <remarks>
    /// The formula stands only when the normal force and the minor-axis
    /// moment are negligible, the transformed second moment of area is
    /// positive and the formula agrees with the recorded value within a
    /// relative <see cref="AgreementToleranceRel"/>; otherwise the recorded
    /// value stands in.
    /// </remarks>
    private static StepExpr BuildSigmaCtMaxStep(
        ConcreteSection section,
        CrackingStressBasis basis,
        Pressure E_cm
    )
    {
        // Only the uncracked-field and staged bases can show a formula. The others always resolve
        // to a recorded leaf.
        return basis switch
        {
            CrackingStressBasis.UncrackedFieldMax u => BuildFromUncrackedField(
                section,
                u,
                E_cm),
            CrackingStressBasis.AlreadyCracked cracked => NumericLeaf(
                cracked.Criterion,
                $"Section already cracked under $f_{{ctm}}$; $\\sigma_{{ct,max}}$ taken as the cracking criterion."
            ),
            CrackingStressBasis.WithheldBiaxial withheld => NumericLeaf(
                withheld.NumericValue,
                "Obtained numerically from the uncracked elastic stress field for this biaxial load case."
            ),
            CrackingStressBasis.CrackedInEarlierStage carried => NumericLeaf(
                carried.Criterion,
                CrackWidthCopy.CrackedInEarlierStage(carried.Stage)
            ),
            CrackingStressBasis.Staged staged => StagedStressExpr
                .Sum("σ_ct,max", staged.Stress, 1.0, "Cracking check") with
            {
                Annotation = staged.InTheTopping
                    ? "The peak tension is in the topping."
                    : null,
            },
        };
    }

    private static StepExpr BuildFromUncrackedField(
        ConcreteSection section,
        CrackingStressBasis.UncrackedFieldMax u,
        Pressure E_cm
    )
    {
        // Here N = 0.0005 kN passes the check, while N = 0.002 kN falls back to the recorded
        // value.
        if (
            !(Math.Abs(u.N.Kilonewtons) < EligibilityToleranceKN
              && Math.Abs(u.M_y.KilonewtonMeters) < EligibilityToleranceKNm)
        )
        {
            return NumericLeaf(u.NumericValue, FieldReadNote);
        }

        // I_xx is taken on the section transformed to E_cm.
        var moduli = section.ElasticProps.GetTransformedProperties(E_cm);
        var denominator = moduli.I_xx.MillimetersToTheFourth;
        // A zero second moment would divide by zero, and a negative one would flip the sign.
        // Either case falls back.
        if (denominator <= 0.0)
        {
            return NumericLeaf(u.NumericValue, FieldReadNote);
        }

        var elasticCentroidY = section.ElasticCentroid.Y.Meters;
        // Metres × 1000 give millimetres. The distance is absolute, so its sign is dropped and the
        // side label carries the direction.
        var heightMillimeters = Math.Abs(u.MaxLocation.Y.Meters - elasticCentroidY) * 1000.0;
        // N·m × 1000 give N·mm, so N·mm × mm / mm⁴ reads in MPa. For example, 50 kN·m, 200 mm and
        // 1e9 mm⁴ give 5e7 × 200 / 1e9 = 10 MPa.
        var momentNewtonMillimeters = Math.Abs(u.M_x.NewtonMeters) * 1000.0;
        // A fibre exactly at the centroid reads as the top fibre.
        var side = u.MaxLocation.Y.Meters >= elasticCentroidY ? "top" : "bottom";
        var matrix = Expr.Step(
            "σ_ct,max",
            Expr.Var("M", momentNewtonMillimeters, "N·mm")
                with
            {
                Label = "bending moment",
            }
                * Expr.Var("y", heightMillimeters, "mm")
                    with
                {
                    Label = "centroid to extreme fibre",
                }
                / Expr.Var("I", denominator, "mm⁴") with
                {
                    Label = "second moment of area",
                },
            "Cracking check",
            UnitConversion.Megapascals
        ) with
        {
            Annotation = $"Tension at the {side} fibre.",
        };

        var recorded = u.NumericValue.Megapascals;
        var calculated = matrix.Evaluate();
        // The mismatch is relative when the recorded value exceeds 1e-6 MPa in magnitude, and
        // absolute otherwise, so a near-zero recorded value is never a divisor.
        var mismatch = Math.Abs(recorded) is > 1e-6 and var a
            ? Math.Abs(calculated - recorded) / a
            : Math.Abs(calculated - recorded);

        // With 10.000 MPa recorded, 10.0005 MPa keeps the formula (mismatch 5e-5), while 10.002
        // MPa falls back (mismatch 2e-4).
        return mismatch > AgreementToleranceRel
            ? NumericLeaf(u.NumericValue, FieldReadNote)
            : matrix;
    }

    /// <summary>
    /// The recorded value becomes a constant in MPa with no operands, and the note explains where
    /// it came from.
    /// </summary>
    private static StepExpr NumericLeaf(Pressure value, string note) =>
        Expr.Step(
                "σ_ct,max",
                new Const(value.Megapascals),
                "Cracking check",
                UnitConversion.Megapascals
            ) with
        {
            Annotation = note,
        };

    /// <summary>
    /// f_ct,eff as a step for the derivation tree: the concrete's f_ctm leaf
    /// for the median criterion, or f_ctk,0.05 over ζ.
    /// </summary>
    private static StepExpr BuildFCtEffStep(
        EffectiveTensileStrength fCtEff,
        OwningConcrete concrete
    )
    {
        // The median form reads Criterion as f_ctm. The characteristic form divides f_ctk,0.05 by
        // ζ, so 2.0 MPa / 1.25 gives 1.60 MPa. An unlisted form throws.
        var denominator = fCtEff.Form switch
        {
            CrackingStressForm.Fctm => MaterialExprs.FctmLeaf(
                fCtEff.Criterion.Megapascals,
                concrete
            ),
            CrackingStressForm.Fctk005OverZeta => Expr.Var(
                "f_ctk,0.05",
                fCtEff.Fctk005.Megapascals,
                "MPa"
            )
                with
            {
                // ζ carries an annotation and a reference only when it was set by hand. Both are
                // null for the annex value, and an unlisted reading throws.
                Label = "characteristic tensile strength",
            }
                / (
                    Expr.Var("ζ", fCtEff.Zeta) with
                    {
                        Label = "crack safety factor",
                        MandatoryDecimals = 2,
                        Annotation = fCtEff.ZetaSource switch
                        {
                            CrackSafetyFactorReading.Stated stated =>
                                CrackWidthCopy.HandSetCrackSafetyFactor(
                                    Expr.Var("ζ", stated.Replaced.Zeta)
                                        with
                                    {
                                        Label = "crack safety factor",
                                        MandatoryDecimals = 2,
                                    }
                                ),
                            CrackSafetyFactorReading.FromTheAnnex => null,
                            _ => throw new ArgumentOutOfRangeException(
                                nameof(fCtEff.ZetaSource)
                            ),
                        },
                        Explanation = fCtEff.ZetaSource switch
                        {
                            CrackSafetyFactorReading.Stated stated =>
                                stated.Replaced.Reference,
                            CrackSafetyFactorReading.FromTheAnnex => null,
                            _ => throw new ArgumentOutOfRangeException(
                                nameof(fCtEff.ZetaSource)
                            ),
                        },
                    }
                ),
            _ => throw new ArgumentOutOfRangeException(nameof(fCtEff)),
        };
        var root = denominator;
        return Expr.Step("f_ct,eff", root, "", UnitConversion.Megapascals);
    }
}
