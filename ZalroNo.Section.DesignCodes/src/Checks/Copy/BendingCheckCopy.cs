namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Prose for the results span of the bending-resistance check.
/// </summary>
/// <remarks>
/// Each string here is a complete clause that opens with its own
/// subject, or is a heading the presentation shell renders
/// verbatim.
/// </remarks>
public static class BendingCheckCopy
{
    /// <summary>
    /// Covers the whole section's envelope, while NoResistanceResolved covers a resistance not
    /// found under this project's combinations.
    /// </summary>
    public const string EnvelopeCouldNotBeComputed =
        "The bending resistance envelope could not be computed for this section.";

    public const string NoResistanceResolved =
        "No bending resistance could be resolved under "
        + "this project's ULS combinations.";

    /// <summary>
    /// Opens by naming where the value came from, because with no solved ultimate state there are
    /// no strains or forces to show.
    /// </summary>
    public const string NoFailureStateToDerive =
        "Read off the interaction surface. No ultimate state could be solved "
        + "for the governing combination, so no derivation follows.";

    public const string AxialResistance = "Axial resistance";

    /// <summary>
    /// Opens the failure state a scaled <see cref="AxialResistance"/>
    /// reports, and points at the tabs that show it.
    /// </summary>
    public const string AxialResistanceOnTheLoadRay =
        "Reached with N and M scaled up together until the section fails. "
        + "This failure state is shown on the Compression and Strain/Force tabs.";

    /// <summary>
    /// Also the prefix MomentResistanceAbout builds on; with "y" it gives "Moment resistance about
    /// y".
    /// </summary>
    public const string MomentResistance = "Moment resistance";

    public const string MomentOverItsResistance = "Design moment over the moment resistance";

    /// <summary>
    /// The larger ratio is reported, so this utilisation can be set by nearness to cracking rather
    /// than by strength.
    /// </summary>
    public const string MomentOverItsResistanceOrCrackingProximity =
        "The larger of the design moment over the moment resistance and "
        + "how close the section is to cracking";

    public const string CompressionBlockStress = "Compression block stress";

    /// <summary>
    /// Owns the reference EC2 3.1.7(3) the narrowing zone cites,
    /// beside the value the zone consumer displays.
    /// </summary>
    public const string NarrowingZoneNote =
        "EC2 3.1.7(3): the compression zone narrows toward the extreme fibre. "
        + "$k$ falls from 1 at constant width to 0.9 at a triangular zone.";

    public const string StressBlockReductionFactor = "Stress block reduction factor";

    /// <summary>
    /// The page note the check copy displays on the content surface,
    /// beside the grade. Text does not hide behind a hover target.
    /// </summary>
    public const string StressBlockReductionGrading =
        "EC2 3.1.7(3) states a flat 10 %. Graded on $t$, the resistance does not "
        + "jump as the bending axis turns off a face, and $\\min(1, h_n/\\lambda x)$ "
        + "fades it to the uniform block of pure compression once the block reaches "
        + "past the section.";

    public const string CompressionZoneTaper = "Taper of the compression zone";

    /// <summary>What the taper's scale means at its two ends.</summary>
    public const string CompressionZoneTaperScale =
        "0 where the block's centroid lies at mid-depth, as in a zone of constant width "
        + "(0.51 lets chamfers and bar holes count as constant width); 1 at a triangle "
        + "with its apex at the extreme fibre, centroid at 2/3.";

    /// <summary>How the resistance values were obtained.</summary>
    public const string NumericalProvenance =
        "Obtained by numerical integration of the strain-compatible cross-section response.";

    /// <summary>
    /// The line reported when the minimum eccentricity is applied.
    /// </summary>
    public static string AssumedMinimumEccentricityApplied(string secondOrderClause, bool floorGoverns) =>
        MinimumEccentricityApplied(secondOrderClause, floorGoverns)
        + AlreadyIncludedAffordance;

    /// <summary>
    /// Names that the margin this line reports is against the axial
    /// resistance rather than the moment resistance.
    /// </summary>
    public static string AssumedMinimumEccentricityGovernsAgainstAxialResistance(string secondOrderClause) =>
        MinimumEccentricityApplied(secondOrderClause, floorGoverns: true)
        + " The utilisation is measured against the axial resistance."
        + AlreadyIncludedAffordance;

    /// <summary>
    /// Names the setting that clears this finding where second-order effects
    /// and geometric imperfections are already included in the load combinations.
    /// </summary>
    private const string AlreadyIncludedAffordance =
        " If your load combinations already include geometric imperfections and "
        + "second-order effects, say so under Minimum eccentricity in Settings.";

    /// <summary>
    /// The sentence both minimum-eccentricity lines open with, so the two stay
    /// in agreement when the clause is revised.
    /// </summary>
    private static string MinimumEccentricityApplied(
        string secondOrderClause,
        bool floorGoverns)
    {
        // The two branches are worded differently but both carry the second-order clause in
        // parentheses and end with a full stop and no trailing space, so the sentences appended
        // after them must begin with a space.
        if (!floorGoverns)
        {
            // In this interpolated string a lone "$" is literal, so "$e_0$" reaches the renderer
            // as maths markup.
            return
                "The entered moments are used as given, with no second-order "
                + $"moment ({secondOrderClause}) added; minimum eccentricity "
                + $"$e_0$ applied, did not govern.";
        }

        // Plain concatenation, so the braces and "$" marks here need no escaping.
        return
            "No second-order moment (" + secondOrderClause + ") is added to the "
            + "entered moments; minimum eccentricity $e_0$ applied and governs.";
    }

    /// <summary>
    /// States the opposite choice the toggle offers, when the designer has set it, in the
    /// shape of the other two lines here: the second-order condition
    /// first, then the sentence it applies to.
    /// </summary>
    public static string AssumedMinimumEccentricityNotApplied(string secondOrderClause) =>
        "Assumed: your load combinations include second-order effects ("
        + secondOrderClause + ") and geometric imperfections, "
        + "so minimum eccentricity $e_0$ is not applied.";

    /// <summary>
    /// Names the axis a partial result was resolved about.
    /// </summary>
    public static string MomentResistanceAbout(string axisLetter)
        => MomentResistance + " about " + axisLetter;
}
