/*
 * Explanation texts and phrase builders for the effective tension area steps of a crack-width
 * calculation. The math inside the texts sits between dollar signs in LaTeX form. Fixed sentences
 * cover the one-face band, the two-face bands, the fallback to steel in the tension zone, and the
 * cases where the counted steel lies beyond the band. The small builder methods fill a given steel
 * description into a sentence and pick the singular or plural wording from a count.
 */
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

public static class EffectiveTensionAreaCopy
{
    public const string ConcreteInTensionFaceBand = "Concrete within $h_{c,ef}$ of the tension face, voids deducted.";
    public const string SteelInTensionFaceBand = "Reinforcement within $h_{c,ef}$ of the tension face.";

    // Two-face counterparts: a band at each reinforced face.
    public const string ConcreteInEachFaceBand = "Concrete within $h_{c,ef}$ of each reinforced face (EC2 Fig. 7.1c), voids deducted.";
    public const string SteelInEachFaceBand = "Reinforcement within $h_{c,ef}$ of a face (EC2 Fig. 7.1c); any between the two bands is left out.";
    public const string SteelSharedWithTheOtherFace = "Reinforcement within $h_{c,ef}$ of this face; a layer where both faces' bands meet counts half (EC2 Fig. 7.1c).";
    public const string TendonsSharedWithTheOtherFace = "Bonded tendons within $h_{c,ef}$ of this face; a tendon where both faces' bands meet counts half (EC2 Fig. 7.1c).";

    /// <summary>
    /// Used when no bar lies within the band, so the bars of the whole tension zone are counted.
    /// </summary>
    public const string BarsInTensionZone = "No bar within $h_{c,ef}$ of the tension face, so the bars in the tension zone count (EC2 §7.3.4(3)).";
    public const string TendonsInTensionZone = "No bonded tendon within $h_{c,ef}$ of the tension face, so the bonded tendons in the tension zone count (EC2 §7.3.4(3)).";

    /// <summary>
    /// These three texts differ by which result the Eq. 7.14 limit bounds: the spacing, the width,
    /// or the width and the allowed stress.
    /// </summary>
    public const string SpacingBoundedBeyondTheBand = "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $s_{r,max}$ is capped at Eq. 7.14's $1.3(h-x)$.";
    public const string WidthBoundedBeyondTheBand = "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $w_k$ is capped at Eq. 7.14's $1.3(h-x)$ times the strain at the tension surface.";
    /// <summary>
    /// The doubled backslash in this string yields a single backslash, so the text holds \sigma_s.
    /// </summary>
    public const string StressBoundedBeyondTheBand = "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $w_k$ is the smaller of the Eq. 7.11 and Eq. 7.14 widths, and $\\sigma_s$ the larger stress either allows at $w_{max}$.";

    public const string UncrackedLineDepth =
        "Depth of the uncracked zero-stress line, which $A_{ct}$ and this band are measured to.";

    public const string DepthNormalToTheUncrackedLine =
        "Section depth normal to the uncracked zero-stress line.";

    public const string NoSteelAtThisFace = "No steel lies in this face's half, so the band runs to mid-depth.";

    /// <summary>
    /// The steel argument is meant to be one of the phrases built below.
    /// </summary>
    public static string DInBending(string steel) =>
        $"From the compression fibre to the centroid of {steel} in tension.";

    public static string DInThroughTension(string steel) =>
        $"From the far face to the centroid of {steel} this face's band holds.";

    public static string BarsPhrase(string marks) => $"the {marks} bars";
    public static string LayersPhrase(string marks, int count) =>
        count == 1 ? $"the {marks} layer" : $"the {marks} layers";
    /// <summary>
    /// A count of 1 gives "the bonded tendon"; any other count is written into the text, as in "the
    /// 3 bonded tendons".
    /// </summary>
    public static string TendonsPhrase(int count) =>
        count == 1 ? "the bonded tendon" : $"the {count} bonded tendons";
}
