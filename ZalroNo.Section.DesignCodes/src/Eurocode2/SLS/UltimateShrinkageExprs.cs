using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
///   <para>
///     The ultimate shrinkage strains, at infinite age, of EN 1992-1-1 and of the Annex B model of
///     EN 1992-1-1:2023.
///   </para>
///   <para>
///     <strong>Final drying</strong> is Eq. 3.9, <code>ε_cd,0 · β_ds(∞)</code> with <code>β_ds(∞)≡1</code>;
///     <code>t_s</code> only sets how fast it develops.
///   </para>
///   <para>
///     <strong>Final autogenous</strong> is EN 1992-1-1 Eq. 3.12-3.13 with <code>β_as(∞)≡1</code>.
///   </para>
/// </summary>
public static class UltimateShrinkageExprs
{
      private const string EpsCdInfSymbol = @"\varepsilon_{\mathrm{cd}}(\infty)";

      /// <summary> <c>ε_cd,0·β_ds</c> (EN 1992-1-1 Eqs. 3.9, 3.11) at infinite age.</summary>
      /// <remarks>
      ///   <para>
      ///     <strong><c>β_ds(∞) ≡ 1</c>.</strong> Eq. 3.10 holds the concrete age, but at infinite age 
      ///     it is 1, so the entered age does not enter the result.
      ///   </para>
      ///   <para>
      ///     <c>h_0</c> selects <c>k_h</c> from Table 3.3; it must be positive.
      ///   </para>
      /// </remarks>
      public static StepExpr UltimateDryingShrinkage( UnitsNet.Pressure f_cm, double RH, CementClass cementClass, double h0_mm )
      {
            // A zero or negative h_0 throws here, before any k_h lookup.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero( h0_mm );
            // The first tuple element is not needed. With β_ds(∞) = 1, the result is just k_h ·
            // ε_cd,0.
            var (_, k_h, uncoefficientedDryingShrinkage)
                  = MaterialExprs.DryingShrinkageBasis( h0_mm, f_cm, RH, cementClass );

            return Expr.Step( EpsCdInfSymbol,
                        k_h * uncoefficientedDryingShrinkage, "Ultimate drying shrinkage (3.9)", Dimensionless )
                  with
                  {
                        // h_0 is printed with at most one decimal, so 200 shows as "200" and 187.5
                        // as "187.5".
                        Display = RatioDisplay.None,
                        EurocodeRef = "EC2 Eq. 3.9",
                        Explanation = $"$\\beta_{{ds}}=1.0$, independent of the entered concrete age; "
                              + $"$h_0$ = {h0_mm:0.#} mm selects $k_h$ (EC2 Table 3.3)."
                  };
      }

      /// <summary>
      ///   <c>ε_ca(∞)</c> (EN 1992-1-1 Eq. 3.12-3.13), the final autogenous shrinkage.
      /// </summary>
      /// <remarks>
      ///   <c>β_as(∞)≡1</c>, so the entered concrete age does not enter the result.
      /// </remarks>
      public static StepExpr UltimateAutogenousShrinkage( UnitsNet.Pressure f_ck )
            => MaterialExprs.FinalAutogenousShrinkage( f_ck )
                  with { Explanation = "$\\beta_{as}=1.0$, independent of the entered concrete age (EC2 Eq. 3.12-3.13)." };

      /// <summary>
      ///   Ultimate basic shrinkage <c>ε_cbs(∞)</c> (EN 1992-1-1:2023 Formula (B.26)), with no age term.
      /// </summary>
      public static StepExpr UltimateBasicShrinkage2023( UnitsNet.Pressure f_cm, CementClass cementClass )
      {
            // f_cm enters as a plain megapascal number with a text unit, because the Annex B
            // helpers take the variable and not the quantity.
            var fMPa = Expr.Var( "f_cm", f_cm.Megapascals, "MPa" ) with { Label = "mean concrete strength" };

            // No β_bs,t factor is applied, so the ultimate value is the notional basic shrinkage
            // itself.
            return Expr.Step( @"\varepsilon_{\mathrm{cbs}}(\infty)", AnnexBCreepShrinkageExprs2023.NotionalBasicShrinkage( fMPa, cementClass ),
                        "Ultimate basic shrinkage (B.26)", Dimensionless ) with
                  {
                        Display = RatioDisplay.None,
                        EurocodeRef = "EC2 Formula (B.26)",
                        Explanation = "$\\beta_{bs,t}=1.0$, independent of the entered concrete age (EC2 Formula (B.27))."
                  };
      }

      /// <summary>
      ///   Ultimate drying shrinkage <c>ε_cds(∞) = ε_cds0(f_cm)·β_RH(RH,f_cm)</c>
      ///   (EN 1992-1-1:2023 Formula (B.28)). There is no cross-section size term: <c>h_n</c> sets only
      ///   how fast it develops.
      /// </summary>
      public static StepExpr UltimateDryingShrinkage2023( UnitsNet.Pressure f_cm, double RH, CementClass cementClass )
      {
            // f_cm is passed as a plain megapascal variable, because both Annex B helpers below
            // read it in that form.
            var fMPa = Expr.Var( "f_cm", f_cm.Megapascals, "MPa" ) with { Label = "mean concrete strength" };
            // β_RH is built as its own term so that it appears in the report as a separate factor
            // of the product.
            var betaRH = AnnexBCreepShrinkageExprs2023.DryingHumidityFactor( fMPa, RH );

            return Expr.Step( @"\varepsilon_{\mathrm{cds}}(\infty)",
                        AnnexBCreepShrinkageExprs2023.NotionalDryingShrinkage( fMPa, cementClass ) * betaRH,
                        "Ultimate drying shrinkage (B.28)", Dimensionless ) with
                  {
                        Display = RatioDisplay.None,
                        EurocodeRef = "EC2 Formula (B.28)",
                        Explanation = "$\\beta_{ds}=1.0$, independent of the entered concrete age; $h_n$ sets only how fast it develops (EC2 Formula (B.33))."
                  };
      }
}
