/*
 * Works out the early-age crack width caused by internal restraint under a temperature difference.
 * Build compares the restrained strain with the early-age tensile strain capacity. If the section
 * stays uncracked, w_k is a constant zero. Otherwise w_k is the restrained-face crack spacing
 * times the crack-inducing strain. Either way the width is checked against the allowable width and
 * wrapped in a single episode result.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static class SlsInternalRestraintCrackWidthCalculator
{
   public readonly record struct CiriaInternalRestraintLayout(
      AggregateType Aggregate,
      AggregateSand Sand,
      RestrainedFaces Faces,
      double H_mm,
      double X_mm,
      AllowableCrackWidth WMax);

   public static SlsInternalRestraintCrackWidthResult Build(
      CiriaInternalRestraintLayout layout,
      IEurocode2NationalAnnex na,
      double deltaT_degC,
      double fctm3_MPa,
      double EcmEn3_MPa)
   {
      StepExpr restrainedStrainExpr = CiriaRestrainedStrainExprs.RestrainedStrainInternal(layout.Aggregate,
         layout.Sand, deltaT_degC);
      StepExpr capacityExpr = CiriaRestrainedStrainExprs.TensileStrainCapacityEarlyAge(layout.Aggregate, fctm3_MPa,
         EcmEn3_MPa);
      StepExpr crackInducingExpr = CiriaRestrainedStrainExprs.CrackInducingStrain(restrainedStrainExpr, capacityExpr);
      StepExpr srMaxExpr = CrackSpacingExprs.BuildForRestrainedFace(na, layout.Faces, layout.H_mm, layout.X_mm,
         CrackSpacingK1.CiriaEarlyAge);
      NamedExpr wMaxExpr = layout.WMax.ToExpr();
      // Both strains are evaluated here only to pick the branch, while the expressions stay intact
      // for the reported working.
      double eRes = restrainedStrainExpr.Evaluate();
      double ectu = capacityExpr.Evaluate();
      // The test is strict, so equal strains count as uncracked.
      bool cracked = eRes > ectu;
      // Strains print in microstrain, so 0.00012 shows as 120 and, against 0.0001, the ratio shows
      // 1.20. Invariant formatting keeps the decimal point independent of culture.
      string compareTxt = FormattableString.Invariant($"$\\varepsilon_r={eRes * 1e6:0.#}$ µε; $\\varepsilon_{{ctu}}={ectu * 1e6:0.#}$ µε; ratio {eRes / ectu:0.00}");

      if (!cracked)
      {
         // A zero width still goes through RatioCheck, so the allowable-width check is reported
         // even when no crack forms.
         StepExpr wkUncracked = Expr.Step("w_k", new Const(0), "Calculated internal-restraint crack width",
            UnitConversion.Millimeters, 1, 1) with
         {
            EurocodeRef = "C766 Eq. 3.3",
            Annotation = $"Uncracked: {compareTxt}; $w_k=0$."
         };
         SlsRestraintCrackWidthEpisodeResult episode = new(
            wkUncracked.AsCalcValue<UnitsNet.Length>(),
            RatioCheck.For(wkUncracked, wMaxExpr),
            false);
         return new SlsInternalRestraintCrackWidthResult(episode);
      }

      StepExpr wkExpr = Expr.Step("w_k", srMaxExpr * crackInducingExpr, "Calculated internal-restraint crack width",
         UnitConversion.Millimeters, 1, 1) with
      {
         EurocodeRef = "C766 Eq. 3.16",
         Annotation =
            $"Cracked: {compareTxt}; $w_k=s_{{r,max}}(\\varepsilon_r-0.5\\varepsilon_{{ctu}})$ (C766 Eq. 3.16)."
      };
      // The final argument records that this episode is cracked.
      SlsRestraintCrackWidthEpisodeResult crackedEpisode = new(
         wkExpr.AsCalcValue<UnitsNet.Length>(),
         RatioCheck.For(wkExpr, wMaxExpr),
         true);
      return new SlsInternalRestraintCrackWidthResult(crackedEpisode);
   }
}
