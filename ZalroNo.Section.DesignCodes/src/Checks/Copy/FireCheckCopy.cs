using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// <br>
/// The strings the fire check cards show. One place for them, so a
/// line and the detail behind it cannot drift apart.
/// </br>
/// </summary>
public static class FireCheckCopy
{
  /// <summary>
  /// Both cards open with the same line when the fire design is off.
  /// </summary>
  public const string FireDesignOff = "Fire design is off.";

  /// <summary>
  /// Both cards open with the same line when no fire class is chosen.
  /// </summary>
  public const string NoFireClassChosen = "No fire class is chosen.";

  /// <summary>
  /// Shown where a column's REI class is read as R.
  /// </summary>
  public const string ColumnReiReadAsR =
    "REI is read as R: a column has no separating function.";

  /// <summary>
  /// Shown where each bar's axis distance is measured to the nearer face.
  /// </summary>
  public const string AxisToNearerFace =
    "Each bar's axis distance is measured to the nearer face.";

  /// <summary>
  /// Shown where the wall table's row was derived from an R class: Table
  /// 5.4 prints REI classes, and R reads the same row.
  /// </summary>
  public const string RReadsReiRow =
    "Table 5.4 prints REI classes; R reads the same row.";

  /// <summary>
  /// Shown where an R class is chosen, which sets no thickness.
  /// </summary>
  public const string ThicknessNotRequiredForR =
    "An R class sets no thickness for fire (EN 1992-1-2 §5.7.1(2)).";

  /// <summary>
  /// Shown where the section holds no topping or screed.
  /// </summary>
  public const string NoToppingOrScreedCredited =
    "No topping or screed is credited: the section holds none " +
    "(EN 1168 Table G.1 Note 1).";

  /// <summary>
  /// Shown beside the thickness: the joints between slabs are not checked.
  /// </summary>
  public const string JointIntegrityNotVerified =
    "Integrity at the joints between slabs is not verified " +
    "(EN 1992-1-2 §4.6).";

  /// <summary>
  /// The thickness row's detail note.
  /// </summary>
  public const string ThicknessDetailNote =
    NoToppingOrScreedCredited + " " + JointIntegrityNotVerified;

  /// <summary>
  /// The display name of a beam's fire exposure.
  /// </summary>
  public static string ExposureName(BeamFireExposure exposure)
    => exposure switch
    {
      BeamFireExposure.ThreeSides => ThreeSides,
      BeamFireExposure.AllSides => AllSides,
      _ => throw new SwitchExpressionException(exposure)
    };

  /// <summary>
  /// The exposure that reads the top face as protected.
  /// </summary>
  public const string ThreeSides = "Three sides";
  /// <summary>The exposure that counts the top face as exposed too.</summary>
  public const string AllSides = "All sides";

  /// <summary>
  /// The hint that explains the two exposures.
  /// </summary>
  public const string ExposureHint =
    "Three sides reads the top as protected, as Tables 5.5 and 5.6 " +
    "assume. All sides counts the top face and adds the height and area " +
    "limits of EN 1992-1-2 §5.6.3.";

  /// <summary>
  /// Shown when the section holds no strand in the lower half of the slab.
  /// </summary>
  public const string NoStrandInLowerHalf =
    "Not verified: the axis distance is verified for strands in the " +
    "lower half of the slab, and it holds none.";

  /// <summary>
  /// Shown when the slab has no $a_{50\%}$ level because the cores are
  /// nowhere as wide as the webs.
  /// </summary>
  public const string NoA50Level =
    "Not verified: the cores are nowhere as wide as the webs, so the " +
    "slab has no $a_{50\\%}$ level (EN 1168 G.1.2).";

  /// <summary>
  /// Shown once $\theta_{cr}$ is below 350 °C, where temperature profiles
  /// are needed.
  /// </summary>
  public const string CriticalTemperatureBelow350 =
    "Not verified: $\\theta_{cr}$ is below 350 °C, where temperature " +
    "profiles are needed (EN 1992-1-2 §5.2(8)).";

  /// <summary>
  /// Shown when no bending resistance could be resolved for the fire
  /// combination, so $M_{Rd}$ is unavailable rather than zero.
  /// </summary>
  public const string NoBendingResistanceInFire =
    "No bending resistance could be resolved for the fire combination.";

  /// <summary>
  /// The strand axis distance card's detail note.
  /// </summary>
  public const string StrandAxisDistanceDetailNote =
    "The strand stress divides by the cold bending resistance the " +
    "bending row reads at this section.";

  /// <summary>
  /// Shown when strands above mid-depth are left out.
  /// </summary>
  public const string UpperStrandsNotCounted =
    "Strands above mid-depth are not counted.";

  /// <summary>
  /// Shown below R 60, where the shear at the support needs no
  /// verification.
  /// </summary>
  public const string ShearAtSupportNotRequiredBelowR60 =
    "Below R 60 the shear at the support needs no verification (EN 1168 G.1.3).";

  /// <summary>
  /// Shown when the section's depth is outside Table G.2's 160 to 400 mm.
  /// </summary>
  public const string ShearAtSupportOutsideTableG2 =
    "Not verified: Table G.2 covers slabs 160 to 400 mm deep (EN 1168 G.2).";

  /// <summary>
  /// The premises of Table G.2.
  /// </summary>
  public const string ShearAtSupportTableAssumptions =
    "Table G.2 of the informative Annex G assumes strands cut at the " +
    "slab ends, a 70 mm support length and 1.88 cm²/m of longitudinal " +
    "tie reinforcement at about mid-height (EN 1168 G.2 Note 2).";

  /// <summary>
  /// The tie reinforcement Table G.2 assumes.
  /// </summary>
  public const string ShearAtSupportTieAssumed =
    "Assumes 1.88 cm²/m of longitudinal tie reinforcement at about " +
    "mid-height, as Table G.2 does (EN 1168 G.2 Note 2).";

  /// <summary>
  /// Shown when there is no fire combination to check.
  /// </summary>
  public const string NoFireCombination =
    "No fire combination: enter the characteristic loads it is combined from.";

  /// <summary>
  /// Shown when no fire combination carries a shear force.
  /// </summary>
  public const string NoShearInFireCombination =
    "No fire combination carries a shear force.";

  /// <summary>
  /// Shown when the shear is zero in every fire combination.
  /// </summary>
  public const string ShearZeroInEveryFireCombination =
    "Shear is zero in every fire combination.";

  /// <summary>
  /// Shown where no screed is credited.
  /// </summary>
  public const string NoScreedCredited =
    "No screed is credited (EN 1992-1-2 §5.7.1(2), Figure 5.7).";

  /// <summary>
  /// Shown where no support condition is set.
  /// </summary>
  public const string NoSupportCondition =
    "No support condition is set.";

  /// <summary>
  /// The lower-half line, worded for layers.
  /// </summary>
  public const string NoLayerInLowerHalf =
    "Not verified: the axis distance is verified for layers in the " +
    "lower half of the slab, and it holds none.";

  /// <summary>
  /// Shown when layers above mid-depth are left out.
  /// </summary>
  public const string UpperLayersNotCounted =
    "Layers above mid-depth are not counted.";

  /// <summary>
  /// The premise of the moment ratio.
  /// </summary>
  public const string MomentRatioPremise =
    "$M_{Ed,fi}/M_{Rd}$ stands for " +
    "$(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, equal under an " +
    "unchanged internal lever arm.";

  /// <summary>
  /// The axis distance row's detail note.
  /// </summary>
  public const string AxisDistanceDetailNote =
    "The steel stress divides by the cold bending resistance the " +
    "bending row reads at this section.";

  /// <summary>
  /// The conditions a slab read as continuous is subject to, neither of
  /// them verified.
  /// </summary>
  public const string ContinuousConditions =
    "Read as continuous: redistribution at normal temperature at most " +
    "15 % (EN 1992-1-2 §5.7.3(2)) and top steel over each support to " +
    "0.3 $l_{eff}$ by Eq. (5.11) (§5.6.2(3)). Neither is verified.";

  /// <summary>
  /// The fire card's Load level line.
  /// </summary>
  public const string LoadLevelLine =
    "Load level in fire";

  /// <summary>
  /// The premise of the load level line.
  /// </summary>
  public const string LoadLevelPremise =
    "$M_{Ed}$ is the largest ULS moment in the fire combination's sense.";

  /// <summary>
  /// Shown on the fire card's Load level line when no ULS combination
  /// carries a moment in the fire combination's sense, so the check has no
  /// design effect to set the ratio against.
  /// </summary>
  public const string NoUlsMomentForLoadLevel =
    "No ULS combination carries a moment in the fire combination's " +
    "sense, which $\\eta_{fi}$ divides by.";

  /// <summary>
  /// Shown for unbonded tendons, which are outside the tables.
  /// </summary>
  public const string UnbondedTendons =
    "Not verified: unbonded tendons are outside EN 1992-1-2 §5.2(7).";

  /// <summary>
  /// Shown for post-tensioned tendons.
  /// </summary>
  public const string PostTensionedTendons =
    "Not verified: the row reads pre-tensioned tendons, and these are " +
    "post-tensioned.";

  /// <summary>
  /// Shown when the section has no exposed side, so none of the rows the
  /// tables' exposed sides determine is applicable.
  /// </summary>
  public const string NoExposure =
    "No exposed sides are set.";

  /// <summary>
  /// Shown where a beam's REI class is read as R.
  /// </summary>
  public const string ReiReadAsR =
    "REI is read as R: a beam has no separating function.";

  /// <summary>
  /// Shown where a bottom flange would need $d_{eff}$ and $a_{eff}$, which
  /// are not evaluated.
  /// </summary>
  public const string BottomFlange =
    "Not verified: a bottom flange needs $d_{eff}$ and $a_{eff}$ by " +
    "EN 1992-1-2 §5.6.1(5)-(6), which are not evaluated.";

  /// <summary>
  /// The line label of the bottom flange's effective depth.
  /// </summary>
  public const string BottomFlangeDepth =
    "Effective depth of the bottom flange";

  /// <summary>
  /// The Premise of the bottom flange distance rows.
  /// </summary>
  public const string BottomFlangeAxisPremise =
    "The axis distance increases where $b > 1.4 b_w$ and $b d_{eff} < " +
    "2 b_{min}^2$. The minimum width comes from Table 5.5.";

  /// <summary>
  /// Shown where the critical temperature reduces the required distance
  /// of a bottom flange.
  /// </summary>
  public const string BottomFlangeTemperatureReduction =
    "When the critical temperature reduces the required distance, the " +
    "flange increase is also checked on the table value.";

  /// <summary>
  /// The note of the layer distance row.
  /// </summary>
  public const string BottomFlangeLayerDistance =
    "The smallest distance in the layer to any exposed face. " +
    "The ledges are exposed.";

  /// <summary>
  /// The premise of the bottom flange's web width reading.
  /// </summary>
  public const string BottomFlangeWebWidth =
    "The web width governs the table reading when the steel being " +
    "checked extends above the bottom flange.";

  /// <summary>
  /// The note on the web width near interior supports.
  /// </summary>
  public const string BottomFlangeContinuousSupport =
    "Verify the web width within two section depths of each interior " +
    "support, or verify that spalling cannot occur (EN 1992-1-2 §5.6.2(5)).";

  /// <summary>
  /// Shown where the section is a drawn outline, which Tables 5.5 and 5.6
  /// cannot read.
  /// </summary>
  public const string CustomOutline =
    "Not verified: Tables 5.5 and 5.6 read the width of a section in EN " +
    "1992-1-2 Figure 5.4 (§5.6.1(3)), and a drawn outline has none.";

  /// <summary>
  /// Shown in place of the table row where the beam is circular.
  /// </summary>
  public const string CircularBeam =
    "Not verified: Tables 5.5 and 5.6 read a beam's width, and a circular " +
    "section appears only in the column tables (EN 1992-1-2 §5.3).";

  /// <summary>
  /// The lower-half line, worded for beams.
  /// </summary>
  public const string NoSteelInLowerHalf =
    "Not verified: the axis distance is verified for the steel in the " +
    "lower half of the beam, and it holds none.";

  /// <summary>
  /// The upper-half line, worded for beams.
  /// </summary>
  public const string NoSteelInUpperHalf =
    "Not verified: the axis distance is verified for the steel in the " +
    "upper half of the beam, and it holds none.";

  /// <summary>
  /// Shown when steel below mid-depth is left out.
  /// </summary>
  public const string LowerSteelNotCounted =
    "Steel below mid-depth is not counted.";

  /// <summary>
  /// Shown when steel above mid-depth is left out.
  /// </summary>
  public const string UpperSteelNotCounted =
    "Steel above mid-depth is not counted.";

  /// <summary>
  /// The premise of the tension ratio.
  /// </summary>
  public const string TensionRatioPremise =
    "$N_{Ed,fi}/N_{Rd}$ stands for " +
    "$(E_{d,fi}/E_d)\\cdot(A_{s,req}/A_{s,prov})$, $N_{Rd}$ the cold " +
    "tension resistance of all the steel.";

  /// <summary>
  /// The conditions a beam read as continuous is subject to, none of them
  /// verified.
  /// </summary>
  public const string BeamContinuousConditions =
    "Read as continuous: redistribution at normal temperature at most " +
    "15 % (EN 1992-1-2 §5.6.2(2)) and top steel over each support to " +
    "0.3 $l_{eff}$ by Eq. (5.11) (§5.6.2(3)). Neither is verified, nor " +
    "the wider section Table 5.7 asks at the first interior support " +
    "(§5.6.2(6)).";

  /// <summary>
  /// Shown when no fire combination compresses the section to
  /// $\nu_d > 0.1$ at the persistent concrete strength.
  /// </summary>
  public const string NoCompressionMemberCombination =
    "No fire combination compresses the section to $\\nu_d$ > 0.1 at " +
    "the persistent $f_{cd}$ (EN 1998-1 §5.1.2).";

  /// <summary>
  /// Shown when no buckling length in fire is set.
  /// </summary>
  public const string NoBucklingLength =
    "No buckling length in fire is set.";

  /// <summary>
  /// Shown when no clear height is set.
  /// </summary>
  public const string NoClearHeight =
    "No clear height is set.";

  /// <summary>
  /// Shown when no bracing is set.
  /// </summary>
  public const string NoBracing =
    "No bracing is set.";

  /// <summary>
  /// Shown where no exposed side of the wall is set.
  /// </summary>
  public const string NoWallExposure =
    "No exposed sides of the wall are set.";

  /// <summary>
  /// Shown for unbraced columns and walls, which the tables do not cover.
  /// </summary>
  public const string Unbraced =
    "Not verified: EN 1992-1-2 tabulates columns and walls in braced " +
    "structures, and the Swedish annex adds no tables for unbraced " +
    "ones (§5.3.1 Note).";

  /// <summary>
  /// Shown when no ULS combination compresses the section: $\mu_{fi}$
  /// divides by the largest ULS compression.
  /// </summary>
  public const string NoUlsCompression =
    "No ULS combination compresses the section, which " +
    "$\\mu_{fi}$ divides by.";

  /// <summary>
  /// The premise of the load level in fire line.
  /// </summary>
  public const string LoadLevelInFirePremise =
    "$N_{Ed}$ is the largest ULS compression (EN 1992-1-2 §5.3.2(3) " +
    "Note), which holds where the section resists it with its second-" +
    "order moment.";

  /// <summary>
  /// This premise goes beside the eccentricity rows: the first-order moment is used as combined,
  /// with no minimum eccentricity added.
  /// </summary>
  public const string EccentricityPremise =
    "$M_{0Ed,fi}$ as combined, with no minimum eccentricity added.";

  /// <summary>
  /// This premise goes beside the slenderness readings that use the clear height.
  /// </summary>
  public const string ClearHeightPremise =
    "The clear height is read from the Fire page.";

  /// <summary>
  /// Shown where the column asks a width the table does not tabulate.
  /// </summary>
  public const string WiderThan600 =
    "Not verified: the table asks a width above 600 mm, which needs a " +
    "special assessment of buckling (EN 1992-1-2 Table 5.2b, footnote " +
    "(1)).";

  /// <summary>
  /// Shown where Table 5.2a and 5.2b are read for a column whose shape is
  /// not rectangular.
  /// </summary>
  public const string ColumnShape =
    "Not verified: Tables 5.2a and 5.2b read a rectangular or circular " +
    "column (EN 1992-1-2 §5.3).";

  /// <summary>
  /// Shown where the section is read as exposed on more than one side.
  /// </summary>
  public const string ExposedOnMoreThanOneSide =
    "Read as exposed on more than one side.";

  /// <summary>
  /// Shown where Table 5.4 is read for a wall that holds prestressing steel:
  /// the table is for walls reinforced with reinforcing steel only (§5.4.2(1)).
  /// </summary>
  public const string PrestressedWall =
    "Not verified: Table 5.4 covers reinforced walls, and the section " +
    "holds prestressing steel (EN 1992-1-2 §5.4.2(1)).";
  /// <summary>
  /// Shown above R 90 with $A_s \geq 0.02 A_c$.
  /// </summary>
  public const string BarsSpreadEvenly =
    "With $A_s \\geq 0.02 A_c$ above R 90 the bars are to be spread " +
    "evenly along the sides (EN 1992-1-2 §5.3.3(4)); their placement is " +
    "not verified.";

  /// <summary>
  /// The line labels of the column, wall and beam rows.
  /// </summary>
  public const string ColumnWidthLine = "Column width";
  public const string WallThicknessLine = "Wall thickness";
  public const string MethodABucklingLengthLine = "Method A: buckling length in fire";
  public const string MethodAEccentricityLine = "Method A: first-order eccentricity";
  public const string MethodASteelLine = "Method A: reinforcement ratio";
  public const string EightBarsLine = "Bars for the combination";
  /// <summary>
  /// The text is the same as LoadLevelLine, but the two are separate constants. Changing one leaves
  /// the other as it was.
  /// </summary>
  public const string LoadLevelInFireLine = "Load level in fire";
  public const string MethodALoadLevelLine = "Method A: load level in fire";
  public const string MethodBSlendernessLine = "Method B: slenderness in fire";
  public const string MethodBEccentricityLine = "Method B: first-order eccentricity";
  public const string AnnexCSlendernessLine = "Slenderness in fire";
  public const string AnnexCEccentricityLine = "First-order eccentricity";
  public const string AnnexCLoadLevelLine = "Load level";
  public const string AnnexCOmegaLine = "Mechanical reinforcement ratio";
  public const string AnnexCWidthLine = "Width";
  public const string WallSlendernessLine = "Clear height over thickness";
  public const string WidthLine = "Beam width";
  public const string WebLine = "Web thickness";
  public const string CornerLine = "Side distance of the corner bars";
  public const string CornerWidthLine = "Width up to which corner bars keep 10 mm more";

  /// <summary>
  /// The premise of the beam width row.
  /// </summary>
  public const string TableWidthPremise =
    "The narrowest of the widths the section meets the rules for: $h$ " +
    "and $A_c = 2 b^2$ bound it on four exposed sides (§5.6.3), " +
    "$A_c = 2 b^2$ in a tension member (§5.5(3)), and Eq. (5.4) below a " +
    "critical temperature of 400 °C (§5.2(10)).";

  /// <summary>
  /// The bearing is rounded to whole millimetres: 64.6 prints as 65. The 70 mm is fixed text, and
  /// this method compares nothing.
  /// </summary>
  public static string ShearAtSupportBearingUnderTableG2(double bearing_mm)
    => $"Not verified: the {bearing_mm:0} mm bearing is shorter than the 70 mm support length Table G.2 assumes " +
       "(EN 1168 G.2 Note 2).";

  /// <summary>
  /// eta_fi is printed to two decimals, so 0.734 prints as 0.73. The 0.7 is fixed text, and this
  /// method compares nothing.
  /// </summary>
  public static string LoadLevelAboveTables(double eta_fi, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: $\\eta_{{fi}}$ = {eta_fi:0.00} in {caseName} exceeds the 0.7 the tables are based on (EN 1992-1-2 §5.2(3)).");

  /// <summary>
  /// The case name is joined as passed. String concatenation treats a null name as empty text,
  /// which leaves a double space.
  /// </summary>
  public static string TensionWithoutSagging(string caseName)
    => "Not verified: " + caseName + " is net tension with no sagging " +
       "moment, which Table 5.8 does not cover.";

  /// <summary>
  /// The names are printed as CaseNames.EachOnce returns them, and a full stop closes the sentence.
  /// </summary>
  public static string ReadAsFlexural(IEnumerable<string> caseNames)
    => "Treated as a flexural member: $N_{Ed,fi}$ = 0 in " +
       CaseNames.EachOnce(caseNames) + ".";

  /// <summary>
  /// The force is printed with the sign it is passed with, to at most one decimal: -12.34 prints as
  /// -12.3. The unit is text and is not converted.
  /// </summary>
  public static string ReadAsFlexuralUnderTension(
    double n_Ed_fi, string forceUnit, string caseName)
    => System.FormattableString.Invariant(
      $"Treated as a flexural member under net tension: $N_{{Ed,fi}}$ = {n_Ed_fi:0.#} {forceUnit} in {caseName}.");

  /// <summary>
  /// This method does not test nu_d against 0.1. The sentence states "≤ 0.1" whatever value is
  /// passed.
  /// </summary>
  public static string ReadAsFlexuralWithinNu_d(
    double n_Ed_fi, string forceUnit, IEnumerable<string> caseNames,
    double nu_d)
  {
    (string nEdFiText, string nuDText) = AsPrintedWithinNu_d(n_Ed_fi, nu_d);
    // Only strings are interpolated here. Both numbers arrive from AsPrintedWithinNu_d already
    // formatted invariantly, so the current culture cannot change their decimal separator. The
    // doubled braces print single braces for the subscripts, and each doubled backslash prints one
    // backslash.
    return $"Treated as a flexural member: $N_{{Ed,fi}}$ = {nEdFiText} {forceUnit} of compression in {CaseNames.EachOnce(caseNames)}, $\\nu_d$ = {nuDText} ≤ 0.1 at the persistent $f_{{cd}}$ (EN 1998-1 §5.1.2).";
  }

  /// <summary>
  /// The compression and $\nu_d$ as the flexural line prints them.
  /// </summary>
  public static System.ValueTuple<string, string>
    AsPrintedWithinNu_d(double n_Ed_fi, double nu_d)
  {
    // At most one decimal, and a whole value drops its point: 125.0 prints as 125 and 125.34 as
    // 125.3. Invariant keeps the point a dot in every culture.
    string nEdFiText =
      System.FormattableString.Invariant($"{n_Ed_fi:0.#}");
    // Three decimals, so a value just under 0.1 can print as 0.1: 0.0996 prints as 0.100 beside
    // the fixed "≤ 0.1".
    string nuDText =
      System.FormattableString.Invariant($"{nu_d:0.000}");
    // The compression comes first and nu_d second. ReadAsFlexuralWithinNu_d deconstructs the pair
    // in that order, so swapping them swaps the printed numbers.
    return (nEdFiText, nuDText);
  }

  /// <summary>
  /// The case name is joined as passed; a null name prints as empty text.
  /// </summary>
  public static string BottomFlangeTension(string caseName)
    => "Not verified: " + caseName + " puts the section in net tension, " +
       "which needs a separate check of the whole section.";

  public static string BottomFlangeTopTension(string caseName)
    => "Not verified: " + caseName + " can put the exposed top steel in " +
       "tension, which needs a separate check of the web.";

  public static string TensionWithMoment(string caseName)
    => "Not verified: " + caseName + " carries net tension and a moment, " +
       "and $M_{Ed,fi}/M_{Rd}$ does not give the steel stress under net " +
       "tension (EN 1992-1-2 §5.2(7)).";

  /// <summary>
  /// The moment is printed to at most one decimal, in the unit text passed. The value is not
  /// converted.
  /// </summary>
  public static string BeamMomentAboutY(
    double my_Ed_fi, string momentUnit, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: {caseName} bends the section about y ($M_{{y,Ed,fi}}$ = {my_Ed_fi:0.#} {momentUnit}), and Tables 5.5 and 5.6 read bending about x only.");

  public static string HoggingTSectionOnAllSides(string caseName)
    => "Not verified: " + caseName + " puts the flange of a T-section " +
       "exposed on all sides in tension, and the tables would read the " +
       "flange's width there (EN 1992-1-2 §5.6.1(4)), which is not " +
       "evaluated.";

  /// <summary>
  /// This is worded for the minimum moment, which is checked in both senses, unlike the hogging
  /// line above.
  /// </summary>
  public static string ReversedMinimumHogsTSectionOnAllSides(string caseName)
    => "Not verified: the minimum moment of " + caseName + " is checked " +
       "in both senses (EN 1992-1-1 §6.1(4)), and hogging puts the flange " +
       "of a T-section exposed on all sides in tension, where the tables " +
       "would read the flange's width (EN 1992-1-2 §5.6.1(4)), which is " +
       "not evaluated.";

  /// <summary>
  /// The force is printed to at most one decimal. The table and clause are fixed text, whatever
  /// case is passed.
  /// </summary>
  public static string ReadAsTensionMember(
    double n_Ed_fi, string forceUnit, string caseName)
    => System.FormattableString.Invariant(
      $"Treated as a tension member: $N_{{Ed,fi}}$ = {n_Ed_fi:0.#} {forceUnit} in {caseName}, read on Table 5.5 (EN 1992-1-2 §5.5).");

  /// <summary>
  /// The row is set between "the" and "row", so pass the label without the word "row". rowVerifies
  /// picks only the wording; nothing is checked here.
  /// </summary>
  public static string EveryCombinationCompressionMember(
    string row, bool rowVerifies)
    => rowVerifies
      ? "Every fire combination compresses the section to $\\nu_d$ > 0.1 " +
        "without bending it, which the " + row + " row verifies."
      : "Every fire combination compresses the section to $\\nu_d$ > 0.1 " +
        "without bending it, and the " + row + " row has no table for " +
        "this shape.";

  /// <summary>
  /// Only strings are interpolated, so the culture cannot affect this text. rowVerifies picks only
  /// the wording.
  /// </summary>
  public static string CompressionReadByRow(
    IEnumerable<string> caseNames, string row, bool rowVerifies)
    => rowVerifies
      ? $"Compression to $\\nu_d$ > 0.1 without bending in {CaseNames.EachOnce(caseNames)} is verified by the {row} row."
      : $"Compression to $\\nu_d$ > 0.1 without bending in {CaseNames.EachOnce(caseNames)} is the {row} row's, which has no table for this shape.";

  /// <summary>
  /// The parentheses around the conditional are required. Without them, + binds first and the
  /// condition would be the joined string, which does not compile. Invariant wraps only the part
  /// that carries the number; the appended tail is plain text.
  /// </summary>
  public static string ReadAsFlexuralUnderCompression(
    double n_Ed_fi, string forceUnit, string caseName, string row,
    bool rowVerifies)
    => System.FormattableString.Invariant(
      $"Treated as a flexural member under compression: $N_{{Ed,fi}}$ = {n_Ed_fi:0.#} {forceUnit} in {caseName}, whose compression ") +
       (rowVerifies
         ? "the " + row + " row verifies as well."
         : "the " + row + " row has no table for this shape.");

  /// <summary>
  /// N and e are printed to at most one decimal, lambda to at most one and mu to two. For example,
  /// mu 0.4567 prints as 0.46.
  /// </summary>
  public static string ReadAsColumn(
    double n_Ed_fi, string forceUnit, string caseName, double e_mm,
    double lambda_fi, double mu_fi)
    => System.FormattableString.Invariant(
      $"Treated as a compression member in {caseName}: $N_{{Ed,fi}}$ = {n_Ed_fi:0.#} {forceUnit}, $e$ = {e_mm:0.#} mm, $\\lambda_{{fi}}$ = {lambda_fi:0.#}, $\\mu_{{fi}}$ = {mu_fi:0.00}.");

  /// <summary>
  /// This matches ReadAsColumn without the slenderness, which this sentence does not print.
  /// </summary>
  public static string ReadAsWall(
    double n_Ed_fi, string forceUnit, string caseName, double e_mm,
    double mu_fi)
    => System.FormattableString.Invariant(
      $"Treated as a wall in compression in {caseName}: $N_{{Ed,fi}}$ = {n_Ed_fi:0.#} {forceUnit}, $e$ = {e_mm:0.#} mm, $\\mu_{{fi}}$ = {mu_fi:0.00}.");

  /// <summary>
  /// The names open the sentence and always take the plural verb "do", whatever their number.
  /// </summary>
  public static string NotCompressionMemberReadByRow(
    IEnumerable<string> caseNames, string row, bool rowVerifies)
    => rowVerifies
      ? CaseNames.EachOnce(caseNames) + " do not compress the section to " +
        "$\\nu_d$ > 0.1 and are verified by the " + row + " row."
      : CaseNames.EachOnce(caseNames) + " do not compress the section to " +
        "$\\nu_d$ > 0.1, and the " + row + " row has no table for this " +
        "shape.";

  /// <summary>
  /// As in NotCompressionMemberReadByRow, the names open the sentence with the plural verb "bend".
  /// </summary>
  public static string BendingAlsoReadByRow(
    IEnumerable<string> caseNames, string row, bool rowVerifies)
    => rowVerifies
      ? CaseNames.EachOnce(caseNames) + " also bend the section and are " +
        "verified by the " + row + " row as well."
      : CaseNames.EachOnce(caseNames) + " also bend the section, and the " +
        row + " row has no table for this shape.";

  /// <summary>
  /// mu_fi is printed to two decimals. The 0.7 is fixed text, and this method compares nothing.
  /// </summary>
  public static string LoadLevelAboveWallTable(double mu_fi, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: $\\mu_{{fi}}$ = {mu_fi:0.00} in {caseName} exceeds 0.7, the last column of EN 1992-1-2 Table 5.4.");

  /// <summary>
  /// The ULS name and eccentricity come first and the fire ones second. Both eccentricities are
  /// printed to at most one decimal.
  /// </summary>
  public static string LoadLevelAtSmallerEccentricity(
    double e_Ed_mm, string ulsName, double e_fi_mm, string fireName)
    => System.FormattableString.Invariant(
      $"Not verified: the largest ULS compression, {ulsName}, acts at $e$ = {e_Ed_mm:0.#} mm, less than the {e_fi_mm:0.#} mm of {fireName}, so $N_{{Ed,fi}}/N_{{Ed}}$ is not on the safe side for $\\mu_{{fi}}$ (EN 1992-1-2 §5.3.2(3)).");

  /// <summary>
  /// The case name is joined as passed; a null name prints as empty text.
  /// </summary>
  public static string BiaxialColumn(string caseName)
    => "Not verified: " + caseName + " bends the section about both axes, " +
       "and the column tables read one first-order eccentricity.";

  /// <summary>
  /// The gate text is set inside the parentheses exactly as passed.
  /// </summary>
  public static string PrestressedOutsideMethodA(string gate)
    => "Not verified: Method A does not apply (" + gate + "), and Table " +
       "5.2b and Annex C cover reinforced columns only (EN 1992-1-2 " +
       "§5.3.3(1)).";

  /// <summary>
  /// omega is printed to two decimals. The 0.1 to 1.0 range is fixed text.
  /// </summary>
  public static string OmegaOutsideAnnexC(double omega)
    => System.FormattableString.Invariant(
      $"Not verified: $\\omega$ = {omega:0.00} is outside the 0.1 to 1.0 that Table 5.2b and Annex C cover.");

  /// <summary>
  /// n is printed to two decimals. The 0.7 limit is fixed text.
  /// </summary>
  public static string LoadLevelAboveAnnexC(double n, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: $n$ = {n:0.00} in {caseName} exceeds 0.7, the last column of Table 5.2b and Annex C.");

  /// <summary>
  /// lambda_fi is printed to at most one decimal. The limit of 80 is fixed text.
  /// </summary>
  public static string SlendernessBeyondAnnexC(double lambda_fi)
    => System.FormattableString.Invariant(
      $"Not verified: $\\lambda_{{fi}}$ = {lambda_fi:0.#} exceeds 80, the slenderness Annex C covers (EN 1992-1-2 Annex C(1)).");

  /// <summary>
  /// e is printed to at most one decimal: 212.46 prints as 212.5. The limit is stated in words, not
  /// computed.
  /// </summary>
  public static string EccentricityBeyondAnnexC(double e_mm, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: $e$ = {e_mm:0.#} mm in {caseName} exceeds Annex C's high eccentricity, 0.5 $b$ up to 200 mm.");

  /// <summary>
  /// The width is rounded to whole millimetres: 612.7 prints as 613.
  /// </summary>
  public static string WidthBeyondAnnexC(double b_mm)
    => System.FormattableString.Invariant(
      $"Not verified: $b$ = {b_mm:0} mm exceeds the 600 mm Annex C covers (EN 1992-1-2 Annex C(1)).");

  /// <summary>
  /// The ratio is a pure number, not millimetres: 42.37 prints as "42.4 times the thickness".
  /// </summary>
  public static string WallTooSlender(double ratio)
    => System.FormattableString.Invariant(
      $"Not verified: the clear height is {ratio:0.#} times the thickness, above the 40 of EN 1992-1-2 §5.4.1(3).");

  /// <summary>
  /// The tripled braces print a literal opening brace and then the axis placeholder, so axis "z"
  /// prints M_{z,Ed,fi}. The axis text goes into the subscript exactly as passed.
  /// </summary>
  public static string WallInPlaneMoment(
    string axis, double m_Ed_fi, string momentUnit, string caseName)
    => System.FormattableString.Invariant(
      $"Not verified: {caseName} bends the wall in its plane ($M_{{{axis},Ed,fi}}$ = {m_Ed_fi:0.#} {momentUnit}), and Table 5.4 covers walls under out-of-plane action.");
}
