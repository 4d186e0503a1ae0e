using ZalroNo.Section.DesignCodes.Checks.Engine;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Prose for the ec2 spalling order the <c>BeamSpallingCheck</c>
/// gathers. The headers name the derivation's inputs and its
/// results, the facts name what blocked it and the one value that
/// settles the check.
/// </summary>
internal static class BeamSpallingCopy
{
    /// <summary>
    /// The class's name as the results group, the deriver and the
    /// style guide share it.
    /// </summary>
    public const string Name = "Spalling at release";

    /// <summary>
    /// The provisions both orders follow, EC 8.10.2.2(4) with
    /// 8.10.3(4).
    /// </summary>
    public const string Clause = "EN 1992-1-1 §8.10.2.2(4), §8.10.3(4)";

    public const string Height = "beam depth";

    /// <summary>Gross concrete cross-sectional area.</summary>
    public const string Area = "gross concrete area";

    public const string Inertia = "gross second moment of area";

    /// <summary>The first moment behind <c>x_c</c>.</summary>
    public const string Centroid = "concrete centroid above the compression face";

    public const string Eccentricity = "Eccentricity of the prestress resultant";

    public const string Pressure = "Concrete compression at the far face";

    /// <summary>
    /// A complete sentence rather than a header: with no tension across the dispersion section
    /// there is no spalling tie to derive.
    /// </summary>
    public const string AllCompression = "The dispersion section is in compression throughout.";

    /// <summary>The level of zero stress, above the compression face.</summary>
    public const string NeutralAxis = "Zero-stress level above the compression face";

    public const string P2 = "compression resultant in the spalling block";

    public const string P2Position = "height of the spalling block resultant";

    /// <summary>Why the reported split exists in a case with two compression blocks.</summary>
    public const string FitExplanation =
        "The compression blocks balance the axial forces and their first "
        + "moments in the linear stress diagram.";

    /// <summary>
    /// A fact, not a header: it ends the derivation before any transmission length or tie force is
    /// worked.
    /// </summary>
    public const string Unresolved =
        "The linear stress diagram does not give a spalling strut in equilibrium.";

    public const string BaseLength = "Basic transmission length at release";

    public const string Dispersion = "Dispersion length from the beam end";

    public const string TransferPart = "Transmission length assigned to the spalling strut";

    public const string HalfWidth = "minimum beam width";

    /// <summary>The limit never falls inside the first link.</summary>
    public const string FirstLink = "first link from the end";

    /// <summary>
    /// Why the limit is not just the rule's arithmetic in a case where
    /// the rule would forbid the single link a beam has to carry.
    /// </summary>
    public const string FirstLinkExplanation =
        "A single link at the first position is the nearest a tie can sit to "
        + "the end, so the limit is never taken below it.";

    public const string CentroidLimit = "Furthest permitted link group centroid";

    public const string StrutRise =
        "Height of the spalling block resultant above the prestress resultant";

    public const string GroupCentroid = "centroid of the counted links";

    /// <summary>
    /// The flattest strut has the largest cot θ, which CotangentExplanation caps at 2.5.
    /// </summary>
    public const string Cotangent = "Flattest strut that lands its tie at the counted links";

    /// <summary>The reason for the clamp at 2.5.</summary>
    public const string CotangentExplanation = "The strut angle is kept within $1 \\le \\cot\\theta \\le 2.5$.";

    /// <summary>
    /// A 45° strut has cot θ = 1, the lower end of the range CotangentExplanation states.
    /// </summary>
    public const string SteepestCotangent = "cotangent of the 45° strut";

    public const string TieForce = "Vertical tie force";

    public const string Required = "Required vertical spalling reinforcement";

    public const string TensionMoment = "moment of the concrete tension";

    public const string BarArea = "longitudinal tension bar area";

    public const string BarHeight = "longitudinal bar height";

    public const string LongitudinalDemand = "Longitudinal tie moment";

    public const string LongitudinalResistance = "Resistance of the longitudinal tie";

    public const string LongitudinalFails =
        "The longitudinal reinforcement at the tension face does not carry the "
        + "spalling tie moment.";

    /// <summary>
    /// The spalling link group has no room even at cot θ = 1, the steepest strut the range allows,
    /// so no flatter strut is tried.
    /// </summary>
    public const string NoRoom = "The spalling link group does not fit even at 45°.";

    /// <summary>The limit is not negative, but no link sits inside it.</summary>
    public const string NoLinks = "No placed link sits that close to the end.";

    /// <summary>
    /// Unlike NoLinks, this reports that no link exists at all, not that none falls within the
    /// limit.
    /// </summary>
    public const string NoLinksProvided = "No links provided.";

    public const string Placed = "placed vertical links whose centroid lies within the limit";

    /// <summary>
    /// The working a designer checks the required area against. Both
    /// areas are written with as many decimal places as the verdict
    /// needs to read true.
    /// </summary>
    public static string Demand(
        RatioCheck vertical, double cotangent, double required_mm2,
        double centroid_mm, double placed_mm2, int links)
    {
        // The same format string is passed to the placed area, so required and placed figures
        // always show the same number of decimal places and the comparison reads the way the
        // verdict does.
        string format = "F" + vertical.PlacesThatReadTrue(required_mm2, placed_mm2, 0);
        // A centroid limit below zero prints as 0 (−12 mm reads "within 0 mm"), so the sentence
        // never gives a negative distance; cot θ drops trailing zeros, so 2.50 reads "2.5" and
        // 1.00 reads "1".
        return FormattableString.Invariant(
                $"A strut at cot θ = {cotangent:0.##} needs {required_mm2.ToString(format, System.Globalization.CultureInfo.InvariantCulture)} mm² of vertical links with their centroid within {Math.Max(0.0, centroid_mm):F0} mm of the end; ")
            + BeamEndLinkCopy.Area(placed_mm2, format, links, "counted") + ".";
    }
}

/// <summary>
/// Sentence parts the spalling and splitting guidance share, so the
/// two stay in agreement when the wording is revised.
/// </summary>
internal static class BeamEndLinkCopy
{
    /// <summary>The area a link count sits at.</summary>
    public static string Area(double placed_mm2, string format, int links, string verb) =>
        FormattableString.Invariant(
            $"{placed_mm2.ToString(format, System.Globalization.CultureInfo.InvariantCulture)} mm² {verb} ({links} {(links == 1 ? "link" : "links")})");
}
