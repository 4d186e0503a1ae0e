/*
 * Gathers the fixed wording of the member check rows: cracking and stress verdicts, the top-fibre
 * prestress breakdown, anchorage and shear at the support, and the bearing rows citing EC2 Tables
 * 10.2 to 10.5 and EN 1168. Constants are plain text, and the builders splice in words and
 * numbers. Builders that take numbers format them through string.Create with the invariant
 * culture, so a point is the decimal mark whatever the thread culture. Math sits between $ signs,
 * and every backslash in a regular string literal is doubled, so "\\mathrm" prints \mathrm.
 * Several builders are documented to take the face or end constants declared at the end of the
 * class.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Copy hard-coded in the member check rows, where no table supplies it.
/// </summary>
public static class MemberRowsCopy
{
    // \mathrm, not bare words: in math italics reads "f c t,eff" with the commas lost.
    /// <summary>The no-crack row's explanation.</summary>
    public const string UncrackedFace =
        "Uncracked: the tensile stress stays below $f_{ct,\\mathrm{eff}}$.";
    public const string LoadEffects = "Load effects";
    public const string LargestTensileStress = "Largest concrete tensile stress in the stage";

    /// <summary>Carries the face the cracking check runs on.</summary>
    public static string CrackedStateAt(string face) => "Cracking, " + face;

    /// <summary>Format string; pass $\gamma_d$.</summary>
    public static string FactorsCarryTheSafetyClass(double gammaD) => string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"Each factor includes $\\gamma_d$ = {gammaD:0.00} for the safety class.");

    /// <summary>Format string; pass the point load's position in m.</summary>
    public static string ShearReadHereForAPointLoad(double pointLoad_m) => string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"The point load at x {pointLoad_m:0.00} m acts within d of the support face, so the shear is read at this section, not at d from the face (EC2 6.2.1(8)).");

    /// <summary>Format string; pass <see cref="TopFace"/> or <see cref="BottomFace"/>.</summary>
    public static string CrackedHere(string face, string stage) =>
        $"Cracked at the {face} face in {stage}. The stress rows verify the cracked section.";

    /// <summary>Format string; pass <see cref="TopFace"/> or <see cref="BottomFace"/>.</summary>
    public static string CrackCarried(string face, string stage) =>
        $"Cracked at the {face} face in {stage}, and the crack is carried. The stress rows verify " +
        "the cracked section.";

    /// <summary>Format string; pass <see cref="LeftEnd"/> or <see cref="RightEnd"/>.</summary>
    public static string NoSupportMaterial(string end) =>
        "No support material is stated for the " + end + " final bearing.";

    /// <summary>Format string; pass <see cref="LeftEnd"/> or <see cref="RightEnd"/>.</summary>
    public static string NoBedding(string end) =>
        "No bedding is stated for the " + end + " final bearing.";

    /// <summary>
    /// This spells the σEd/fcd symbol out in full instead of using RelativeStressSymbol, so the two
    /// texts are separate and editing one leaves the other unchanged. The band is appended verbatim
    /// after the symbol.
    /// </summary>
    public static string TableMinimum(string band) =>
        "Table 10.2, line support, $\\sigma_{\\mathrm{Ed}}/f_{\\mathrm{cd}}$ " + band;
    /// <summary>
    /// Passing BrickworkSupport gives "Table 10.3, brickwork, line support,
    /// $\sigma_{\mathrm{Ed}}/f_{\mathrm{cd}}$" followed by the band as given.
    /// </summary>
    public static string IneffectiveAtSupport(string material, string band) =>
        $"Table 10.3, {material}, line support, {RelativeStressSymbol} {band}";

    /// <summary>Format string; pass <see cref="LeftEnd"/> or <see cref="RightEnd"/>.</summary>
    public static string NoReaction(string end) =>
        "No ULS combination puts a reaction on the " + end + " final bearing.";
    /// <summary>
    /// The stage name is spliced in once. The sentence only states that slab loads while placing
    /// are not checked on one ledge alone while variable loads still are; it sets nothing itself.
    /// </summary>
    public static string HeldAgainstRotation(string stage) =>
        "In " + stage + " the beam is taken as held against rotation while the slabs are placed, so " +
        "the slabs are not checked on one ledge alone. Variable loads are still checked on each " +
        "ledge alone.";

    /// <summary>Format string; pass the zone's number, its extent in m, the legs, and the link size and spacing in mm.</summary>
    public static string ReadInLinkZone(
        int number, double from_m, double to_m, int legs, double diameter_mm, double spacing_mm) => string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"Link zone {number}, x {from_m:0.###}-{to_m:0.###} m: {legs} legs of Ø{diameter_mm:0.#} at {spacing_mm:0.#} mm.");

    public const string StagedTensileStress =
        "Stresses summed through the stages, mean prestress";
    /// <summary>
    /// InCompression and CracksUnderUpperPrestress are full sentences ending in a full stop, unlike
    /// the surrounding labels, which have none.
    /// </summary>
    public const string InCompression = "In compression.";
    public const string CracksUnderUpperPrestress = "Cracks under $P_{k,sup}$.";
    public const string TensileStressOverStrength = "Tensile stress over tensile strength";
    public const string ConcreteStressOverItsLimit = "Concrete stress over its limit";
    public const string SteelStressOverItsLimit = "Steel stress over its limit";
    public const string TendonStressOverItsLimit = "Tendon stress over its limit";
    public const string CrackWidthOverItsLimit = "Crack width over its limit";
    /// <summary>
    /// These three labels name the top-fibre stress from the prestress, the eccentricity and the
    /// moment. TopFibreStress states the sign rule, compression positive, and TopFibreTension names
    /// the same fibre read as tension.
    /// </summary>
    public const string AxialStressFromThePrestress = "Axial stress from the prestress";
    public const string TopStressFromTheEccentricity = "Top-fibre stress from the strand eccentricity";
    public const string TopStressFromTheMoment = "Top-fibre stress from the moment";
    public const string TopFibreStress =
        "Top-fibre stress on the uncracked transformed section, compression positive";
    public const string TopFibreTension = "Top-fibre tension on the uncracked transformed section";
    public const string StrandEccentricity = "strand eccentricity below the centroid";
    /// <summary>
    /// Here E_p / E_c is written outside $ markup, unlike the symbols in UncrackedFace and
    /// DiagramShift.
    /// </summary>
    public const string TransformedArea = "Transformed area, strands at E_p / E_c";
    public const string TransformedSecondMoment = "Transformed second moment of area";
    public const string TransformedTopModulus = "Transformed section modulus to the top fibre";

    public const string StrandForceAtZeroConcreteStrain =
        "Strand force at zero concrete strain, on the transformed section";

    /// <summary>
    /// ConcreteModulus, StrandModulus and StrandArea start lowercase, as StrandEccentricity does.
    /// </summary>
    public const string ConcreteModulus =
        "concrete elastic modulus";

    public const string StrandModulus =
        "strand elastic modulus";
    public const string StrandArea = "total strand area";

    /// <summary>
    /// CornerPeak labels the extra row, and CornerPeakChecked explains why it appears: the section
    /// is not symmetric about its vertical axis.
    /// </summary>
    public const string CornerPeak = "top-face peak, uncracked section";
    public const string CornerPeakChecked =
        "This section is not symmetric about its vertical axis, so the top-face peak of the " +
        "uncracked section is checked as well.";

    public const string NoPrestressOnTheSection =
        "No prestress acts on this section, so its top fibre is not checked.";
    /// <summary>
    /// These label the anchorage check at the support. AnchorageNotRequired and NoTensionStrands
    /// further down give the two texts for when it is not carried out.
    /// </summary>
    public const string TensileForceToAnchor = "Tensile force to anchor at the support";
    public const string ForceTheStrandsAnchor =
        "Force the tension strands anchor at the support face";
    public const string StrandStressAtTheFace = "Strand stress the anchorage and the strand allow";
    public const string InnerLeverArm = "Inner lever arm";
    public const string EffectiveDepth = "Effective depth";
    public const string ShiftLength = "Tensile force shift";
    /// <summary>
    /// Two net bearing lengths are labelled separately, one for the bearing stress and one for the
    /// length itself.
    /// </summary>
    public const string NetBearingLengthForStress = "Net bearing length for the bearing stress";
    public const string NetBearingLength = "Net bearing length";

    public const string RelativeBearingStress = "Relative bearing stress";

    public const string BearingStrength = "Design bearing strength";

    public const string BearingWidth = "Design bearing width";
    public const string SupportReaction = "Largest support reaction";
    /// <summary>
    /// The two deviation allowances and NominalBearingLength label the bearing-length rows, whose
    /// table names are the last four constants.
    /// </summary>
    public const string SpanDeviation =
        "Allowance for deviations in the distance between the supports";
    public const string LengthDeviation = "Allowance for deviations in the slab length";
    public const string NominalBearingLength = "Nominal bearing length";

    public const string LowerDesignStrength =
        "Lower design strength of the slab and the support";

    /// <summary>
    /// The $a_l$ is math markup. The sentence takes the largest moment within a_l of the section,
    /// in the sense the moment acts at this section.
    /// </summary>
    public const string DiagramShift =
        "The largest moment within $a_l$ of the section on the member's moment diagram, in the sense it acts here";
    public const string ShiftedMoment = "Shifted design moment";

    /// <summary>
    /// BrickworkNeedsPadstone cites EC2 Table 10.3, the same table IneffectiveAtSupport names.
    /// </summary>
    public const string BrickworkNeedsPadstone =
        "Brickwork at this bearing stress needs a concrete padstone (EC2 Table 10.3).";
    public const string ShearTakenAt = "Section the shear is taken at";
    /// <summary>
    /// This covers mainly uniform load. ShearReadHereForAPointLoad gives the point-load case within
    /// d of the face, citing 6.2.1(8).
    /// </summary>
    public const string ShearTakenAtTheRule =
        "Under mainly uniform load the shear is read at d from the support face, against this " +
        "section's own resistance.";
    public const string SupportFace = "support face";
    public const string ShearAtTheSupportFace = "design shear at the support face";
    public const string EffectiveDepthAtTheFace = "effective depth at the support face";

    /// <summary>
    /// The three web-shear notes cite EN 1168: the zone within 0.5h of the support edge is not
    /// checked, only the basic method is used, and filled cores carry the section under Annex F.3.
    /// </summary>
    public const string WebShearWithinHalfDepthOfTheSupport =
        "Within 0.5h of the support's inner edge, which EN 1168 §4.3.3.2.2.3 does not check.";

    public const string WebShearMethodsNotBuilt =
        "Basic method only. The advanced method can give a higher resistance and is not checked. " +
        "Filled cores at a final bearing add their resistance (EN 1168 Annex F.3).";
    public const string WebShearCarriedByFilledCores =
        "The filled cores carry this section: see Filled-core shear (EN 1168 Annex F.3).";

    /// <summary>
    /// This is private and read only by IneffectiveAtSupport; TableMinimum spells the same symbol
    /// out itself.
    /// </summary>
    private const string RelativeStressSymbol = "$\\sigma_{\\mathrm{Ed}}/f_{\\mathrm{cd}}$";
    public const string AnchorageNotRequired =
        "The section at the bearing stays uncracked at $f_{\\mathrm{ctk},0.05}$ under every ULS " +
        "combination, so §8.10.2.3(1) asks for no anchorage check here.";
    public const string NoTensionStrands =
        "No strand below the centroid anchors the tension chord at the support.";
    public const string BearingStress = "Bearing stress";
    /// <summary>
    /// These four support words are the materials of Table 10.3. "≥ C30" and "&lt; C30" split
    /// reinforced concrete by grade.
    /// </summary>
    public const string SteelSupport = "steel";
    public const string ReinforcedConcreteSupport = "reinforced concrete ≥ C30";
    public const string PlainOrLowGradeConcreteSupport = "plain concrete and reinforced concrete < C30";
    public const string BrickworkSupport = "brickwork";
    /// <summary>
    /// These are the words the face and end builders are documented to take. They are lowercase
    /// because they are spliced mid-sentence, as in "the left final bearing".
    /// </summary>
    public const string TopFace = "top";
    public const string BottomFace = "bottom";
    public const string LeftEnd = "left";
    public const string RightEnd = "right";
    public const string IneffectiveAtSlabEnd = "Table 10.4, tendons exposed at the end, line support";
    public const string DryBearing = "Dry bearing, 10.9.4.3(3)";
    public const string SteelOrPrecastSupport = "Table 10.5, steel or precast concrete support";
    public const string BrickworkOrCastInSituSupport =
        "Table 10.5, brickwork or cast in-situ concrete support";
}
