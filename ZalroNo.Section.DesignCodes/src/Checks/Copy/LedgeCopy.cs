/*
 * Holds the fixed labels, excuses and sentence builders for the ledge checks of EN 1992-1-1 Annex
 * J.3: the tie, the hanger leg, the node, the bearing and the nib links of J.3(2) and J.3(3).
 * Constants are plain text. The builders splice in the ledge face through Side, which is lowercase
 * for mid-sentence use, or through Ledge, which is capitalised to start a title. Every number goes
 * through Fixed with the invariant culture, so a point is the decimal mark whatever the thread
 * culture, and the unit helpers fix the decimals and units. Text between $ signs is math markup,
 * and in an interpolated string a doubled brace prints one literal brace.
 */
using ZalroNo.Section.DesignCodes.Checks.MemberRows;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The words behind the ledge checks, kept in one place.
/// </summary>
public static class LedgeCopy
{
    // EN 1992-1-1 Annex J.3. The slab tie and the link leg that hangs the slab live at the ledge.
    public const string NoLinks = "The ledge tie is placed against the links. Switch the links on to check it.";
    /// <summary>The excuse when no slab reaction acts on the ledge, so there is no node to check.</summary>
    public const string NoSlabReaction = "No slab reaction acts on a ledge here.";
    /// <summary>
    /// The labels are kept exactly as worded, including case. Some start lowercase and some
    /// capitalised, and nothing in this class recases them.
    /// </summary>
    public const string LinkCover = "link cover";
    public const string LinkDiameter = "link diameter";
    public const string LinkCentreline = "Concrete face to the link centreline";
    public const string SlabReaction = "design slab reaction on the ledge";
    public const string ReactionToHangerLeg = "Slab reaction to the hanger leg";
    public const string TieDiameter = "ledge tie bar diameter";
    public const string TieCentreline = "Ledge top to the tie centreline";
    public const string LedgeDepth = "ledge depth";
    public const string TieToBottomLeg = "Tie to the bottom link leg";
    public const string CharacteristicStrength = "characteristic concrete strength";
    public const string StrengthReduction = "Strength reduction for cracked concrete";
    public const string NodeFactor = "node factor, one tie direction";
    public const string NodeStrength = "Strength of the node under the strut";
    public const string LeverArm = "Lever arm of the tie";
    public const string StrutInclination = "Strut inclination";
    public const string TieForce = "Tie force per metre";
    public const string TieAreaRequired = "Tie area required";
    public const string BarArea = "area of one tie bar";
    public const string BarSpacing = "tie bar spacing";
    public const string TieAreaProvided = "Ledge tie bars provided";
    /// <summary>
    /// NoHangerLinks, NoNodeLinks and NibLinksNeedTheCage follow the pattern of NoLinks: each names
    /// its check, says it is set against the links, and asks for the links to be switched on.
    /// </summary>
    public const string NoHangerLinks = "The slab reaction hangs from the links. Switch the links on to check it.";
    public const string LegArea = "area of one link leg";
    public const string LinkSpacing = "link spacing";
    public const string HangerLegResists = "Force one link leg hangs per metre";
    public const string Torque = "design torsional moment";
    public const string HangerShare = "Slab reaction on the loaded leg";
    public const string ShearShare = "Shear on the loaded leg";
    public const string TorsionShare = "Torsion on the loaded leg";
    public const string NoNodeLinks = "The ledge node sits against the links. Switch the links on to check it.";
    public const string LedgeProjection = "ledge projection";
    public const string BearingAcrossTheLedge = "Slab bearing across the ledge";
    public const string BearingFaceStress = "Stress on the bearing face";
    public const string StrutLength = "Strut length";
    public const string StrutForce = "Strut force per metre";
    public const string StrutFaceWidth = "Width of the strut face";
    public const string StrutFaceStress = "Stress on the strut face";
    public const string NodeStress = "Largest stress on the node";
    /// <summary>
    /// The Ø / s label pairs the bar diameter with its spacing, the same pair that DrawnBars and
    /// Read take as text such as "8 - 250 mm".
    /// </summary>
    public const string BarsLabel = "Ledge bars Ø / s";
    public const string BarSteelLabel = "Ledge bar steel";
    public const string SlabLengthAsItsSpan = "slab length, taken as its span";
    /// <summary>
    /// The tooltip says one bar entry serves every ledge of the section, so the left and right
    /// ledges read the same bars.
    /// </summary>
    public const string BarsToolTip =
        "Transverse bars in the ledge, crossing where the ledge meets the web. One value serves every "
        + "ledge of the section.";
    // EN 1992-1-1 Annex J.3, 1.0 ≤ tan θ ≤ 2.5.
    public const string StrutOutsideTheModelRow = "Strut outside the range of Annex J.3";
    public const string BearingTheLedgeGives = "Bearing length the ledge gives";

    public const string NibLinksNeedTheCage =
        "The links in the ledge are set against the link cage. Switch the links on to check them.";

    /// <summary>Format string; pass the bars, "8 - 250 mm".</summary>
    public static string DrawnBars(string bars) => $"Ledge bars {bars}";

    /// <summary>The lowercase face, for the sentences.</summary>
    public static string Side(LedgeSide side) => side switch
    {
        LedgeSide.Left => "left",
        LedgeSide.Right => "right"
    };

    /// <summary>
    /// The tie's case, when the ledge bars are not entered.
    /// </summary>
    public static string NoTieBars(LedgeSide side, double least_mm2PerM) =>
        $"Enter the ledge bars in the Links menu. The tie on the {Side(side)} ledge needs at least " +
        $"{least_mm2PerM.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)} mm²/m.";

    /// <summary>Format string; pass <see cref="Side"/>.</summary>
    public static string NodeDoesNotFit(LedgeSide side) =>
        "The strut under the slab reaction on the " + Side(side) +
        " ledge does not fit between the tie and the bottom link leg. Deepen the ledge, or move the " +
        "reaction towards the web.";

    /// <summary>Format string; pass <see cref="Side"/>.</summary>
    public static string StrutOutsideTheModel(LedgeSide side) =>
        "The strut on the " + Side(side) + " ledge lies outside 1.0 ≤ tan θ ≤ 2.5, where EN 1992-1-1 " +
        "Annex J.3 sets the ledge's strut and tie, so the tie is not checked.";

    /// <summary>Format string; pass <see cref="Side"/> and the bars, "8 - 250 mm".</summary>
    public static string Read(LedgeSide side, string bars) =>
        $"The {Side(side)} ledge governs. The tie reads the ledge bars in the Links menu, {bars}.";

    /// <summary>Format string; pass the ledge.</summary>
    public static string Hangs(LedgeSide side) =>
        "The " + Side(side) + " ledge governs. Its slab reaction hangs from the link leg on that " +
        "face, in addition to that leg's shear and torsion.";

    /// <summary>Format string; pass the ledge.</summary>
    public static string NodeUnder(LedgeSide side) =>
        "The " + Side(side) + " ledge governs. The slab bears across the ledge centred on its " +
        "reaction, over twice the distance to the nearer of the web face and the ledge edge.";

    /// <summary>Format string; pass <see cref="Side"/>.</summary>
    public static string BearingOnTheEdge(LedgeSide side) =>
        "The slab reaction on the " + Side(side) + " ledge sits on an edge of the ledge, so the " +
        "slab has no bearing there. Move the reaction inside the ledge.";

    /// <summary>Format string; pass <see cref="Side"/>.</summary>
    public static string NoSlabSpan(LedgeSide side) =>
        "No slab span is stated for the reaction on the " + Side(side) + " ledge.";

    /// <summary>Format string; pass the ledge.</summary>
    public static string SlabBearsOn(LedgeSide side) =>
        "The " + Side(side) + " ledge governs. Per metre of ledge, the slab bears dry on precast " +
        "concrete taken as no weaker than the beam.";

    /// <summary>The row's title.</summary>
    public static string HorizontalNibLinksRow(LedgeSide side, double required_mm2PerM) =>
        Ledge(side) + " ledge: horizontal links of at least " + Area(required_mm2PerM) + " by J.3(2)";

    /// <summary>The row's title.</summary>
    public static string VerticalNibLinksRow(LedgeSide side, double required_mm2PerM) =>
        Ledge(side) + " ledge: vertical links of at least " + Area(required_mm2PerM) + " by J.3(3)";
    /// <summary>
    /// This is the title for the third case, beside the J.3(2) and J.3(3) rows. Like them it starts
    /// with Ledge, so a right ledge reads "Right ledge: J.3 asks for no links".
    /// </summary>
    public static string NoNibLinksRow(LedgeSide side) =>
        Ledge(side) + " ledge: J.3 asks for no links";

    /// <summary>
    /// This is the capitalised twin of Side, used where the face starts the title. Neither switch
    /// has a default arm, so a LedgeSide outside Left and Right throws a SwitchExpressionException
    /// instead of returning a word.
    /// </summary>
    private static string Ledge(LedgeSide side) => side switch
    {
        LedgeSide.Left => "Left",
        LedgeSide.Right => "Right"
    };

    /// <summary>The row's explanation, with invariant-culture numbers.</summary>
    public static string HorizontalNibLinks(
        LedgeSide side, double a_c, double h_c, double k_1, double main_mm2PerM, double required_mm2PerM) =>
        $"On the {Side(side)} ledge $a_c$ = {Millimetres(a_c)} ≤ 0.5·$h_c$ = {Millimetres(h_c / 2)}, so EN 1992-1-1 " +
        $"J.3(2) asks for closed horizontal or inclined links in the ledge of at least $k_1$·$A_{{s,main}}$ = {Fixed(k_1, "0.00")} × {Area(main_mm2PerM)} " +
        $"= {Area(required_mm2PerM)}, in addition to the tie bars.";

    /// <summary>
    /// The row's explanation; <paramref name="armScaledProvision"/> names the provision when k2 is
    /// scaled by the lever arm, and is null when the recommended value is taken.
    /// </summary>
    public static string VerticalNibLinks(
        LedgeSide side, NibLinkFigures figures, string? armScaledProvision)
    {
        // The null check runs first, so a null record fails as an ArgumentNullException naming
        // figures rather than on the first property read.
        ArgumentNullException.ThrowIfNull(figures);
        // This only prints the working of the arm-scaled k2. K_2 itself comes from figures and is
        // not computed here. With A_c = 150, Z_0 = 300 and K_2 = 0.25 the clause reads "0.5 ×
        // 150/300.0 = 0.250 by" followed by the provision. A null provision with K_2 = 0.5 gives
        // "$k_2$ = 0.5, the recommended value".
        string k2 = armScaledProvision is null
            ? "$k_2$ = " + Fixed(figures.K_2, "0.0") + ", the recommended value"
            : $"$k_2$ = 0.5·$a_c$/$z_0$ = 0.5 × {Fixed(figures.A_c, "0")}/{Fixed(figures.Z_0, "0.0")} = {Fixed(figures.K_2, "0.000")} by {armScaledProvision}";
        // The sentence states both J.3(3) conditions, a_c > 0.5·h_c and F_Ed > V_Rd,c, as text
        // only and tests neither. For example, H_c = 400 prints "0.5·h_c = 200 mm". K_2 = 0.25,
        // F_Ed = 80 and F_yd = 434.8 print "0.250 × 80.0/434.8", followed by Required_mm2PerM as
        // given, to one decimal.
        return $"On the {Side(side)} ledge $a_c$ = {Millimetres(figures.A_c)} > 0.5·$h_c$ = {Millimetres(figures.H_c / 2)} " +
            $"and $F_{{Ed}}$ = {Force(figures.F_Ed)} > $V_{{Rd,c}}$ = {Force(figures.V_Rdc)} (6.2.2), so EN 1992-1-1 " +
            $"J.3(3) asks for closed vertical links in the ledge of at least $k_2$·$F_{{Ed}}$/$f_{{yd}}$ = " +
            $"{Fixed(figures.K_2, "0.000")} × {Fixed(figures.F_Ed, "0.0")}/{Fixed(figures.F_yd, "0.0")} " +
            $"= {Area(figures.Required_mm2PerM)}, in addition to the tie bars, with {k2}.";
    }

    /// <summary>
    /// This is the counterpart of the two link rows for when neither clause applies, and like them
    /// it prints the comparisons without testing them. With a_c = 200, h_c = 300, F_Ed = 40 and
    /// V_Rd,c = 55 it reads "200 mm &gt; 0.5·h_c = 150 mm" and "40.0 kN/m ≤ 55.0 kN/m".
    /// </summary>
    public static string NoNibLinks(LedgeSide side, double a_c, double h_c, double f_Ed, double v_Rdc) =>
        $"On the {Side(side)} ledge $a_c$ = {Millimetres(a_c)} > 0.5·$h_c$ = {Millimetres(h_c / 2)}, so J.3(2) does not apply, " +
        $"and $F_{{Ed}}$ = {Force(f_Ed)} ≤ $V_{{Rd,c}}$ = {Force(v_Rdc)} (6.2.2), so J.3(3) does not either: " +
        "EN 1992-1-1 J.3 asks for no links in the ledge.";

    /// <summary>
    /// Every number in this class passes through here. The invariant culture keeps a point as the
    /// decimal mark, and the format string sets the rounding, so 1234.56 with "0.0" prints
    /// "1234.6".
    /// </summary>
    private static string Fixed(double value, string format) =>
        value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Millimetres prints whole millimetres, so 149.6 prints "150 mm".
    /// </summary>
    private static string Millimetres(double value) => Fixed(value, "0") + " mm";
    /// <summary>
    /// Area keeps one decimal, so 12.34 prints "12.3 mm²/m".
    /// </summary>
    private static string Area(double value) => Fixed(value, "0.0") + " mm²/m";
    /// <summary>
    /// Force also keeps one decimal, so 12.34 prints "12.3 kN/m".
    /// </summary>
    private static string Force(double value) => Fixed(value, "0.0") + " kN/m";
}

/// <summary>The figures behind the vertical ledge link explanation.</summary>
public sealed record NibLinkFigures(
    double A_c, double H_c, double F_Ed, double V_Rdc, double K_2, double Z_0, double F_yd,
    double Required_mm2PerM);
