/*
 * Collects the end anchorage ticket's text: labels for the end bar settings, including the two bar
 * end choices, chord force terms, warnings and detailing notes. Most members are fixed strings.
 * NeedsBars is the one builder, turning a required area and a beam end into an instruction. Unlike
 * the other wording classes here it is public, so code outside this assembly can read the same
 * labels.
 */
using System.Globalization;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>The end anchorage ticket's settings and paper wording.</summary>
public static class BeamEndAnchorageCopy
{
    public const string LeftEndBars = "Left end bars";
    public const string RightEndBars = "Right end bars";
    public const string EndBars = "End bars";
    public const string SteelGrade = "Steel grade";
    public const string BarEnd = "Bar end";
    /// <summary>
    /// StraightEnd and LoopOrWeldedEnd are the two bar end choices. StraightEndBarDetailing and
    /// LoopOrWeldedEndBarDetailing are their matching detailing notes.
    /// </summary>
    public const string StraightEnd = "Straight";
    public const string LoopOrWeldedEnd = "Loop or welded";
    public const string Edit = "Edit end bars";

    public const string InTheBottomChord = "Detail these bars in the bottom tension chord.";

    public const string BendingAndShear = "Chord force from bending and shear";

    /// <summary>
    /// Explains why the chord force is not limited to its value at the peak moment; the two
    /// literals join into one string.
    /// </summary>
    public const string NotCappedAtThePeak =
        "Not capped at the chord force at the peak moment: the section there is past its "
        + "bending resistance, so the force here is taken in full.";

    public const string SaggingMoment = "design moment tensioning the bottom chord";
    public const string BendingForce = "Chord force from bending";
    public const string AxialForce = "design axial tension";
    public const string ChordDemand = "Tension force to anchor";
    public const string DemandOverAnchoredForce = "Tension force to anchor over the total anchored force";

    public const string StrandStrength = "design tendon strength";
    public const string StrandArea = "tendon area in the bottom chord";
    public const string StrandForce = "Force the strands anchor";

    public const string MemberBarArea = "member bars in the bottom chord";
    public const string MemberBarForce = "Force the member's bottom bars anchor";

    public const string RequiredArea = "Required end reinforcement";
    public const string ProvidedArea = "provided end reinforcement";
    public const string BarForce = "Force the end bars anchor";
    public const string TotalForce = "Total anchored force";

    public const string StrandsOutsideWeb =
        "The bottom strand force does not follow the web centreline. Verify the transverse load path.";

    public const string Scope =
        "Bottom chord from bending and shear. Verify longitudinal torsion reinforcement separately.";
    public const string NotForBiaxial = "The end anchorage check requires bending about the horizontal axis.";
    public const string NoPeakLever =
        "The lever arm at the peak moment could not be found. Check the bending resistance.";
    public const string NoBottomLever =
        "The lever arm to the bottom chord could not be found. Check the bottom reinforcement.";
    public const string StraightEndBarDetailing =
        "Verify that the end bars continue past the section into the span by their anchorage length.";
    /// <summary>
    /// Extends the straight-end note with a second check: that the loop or weld itself develops the
    /// bars' design yield strength.
    /// </summary>
    public const string LoopOrWeldedEndBarDetailing =
        "Verify that the end bars continue past the section into the span by their anchorage length, "
        + "and that the loop or weld develops their design yield strength.";
    public const string FromBeamEnd = "distance from the beam end";
    public const string EndCover = "end cover";
    public const string LengthBehindTheSection = "Bar length between the section and the beam end";
    /// <summary>
    /// StraightBarEnd and LoopOrWeldedCredit give the two readings of the bar length behind the
    /// section. A straight bar loses one end cover, while a looped or welded bar is taken at full
    /// design yield at the section.
    /// </summary>
    public const string StraightBarEnd = "A straight bar stops one cover short of the beam end.";
    /// <summary>
    /// The dollar signs mark inline math notation, as in CrackedSectionLever.
    /// </summary>
    public const string LoopOrWeldedCredit =
        "A loop or a welded end anchors the end bars, so they carry $f_{yd}$ at the section.";
    public const string CrackedSectionLever =
        "Not taken below $0.9d$: the tendon force is read on a cracked section.";
    public const string NoLinksShear = "Additional tension from the shear shift without links";
    public const string LinksShear = "Additional longitudinal tensile force";

    /// <summary>
    /// Formats with the current culture, unlike the invariant builders elsewhere, so the decimal
    /// separator follows the user's locale. "0.#" keeps at most one decimal, so 452.38 with left
    /// true reads "Provide 452.4 mm² of anchored bottom bars in Left end bars.".
    /// </summary>
    public static string NeedsBars( double area_mm2, bool left ) =>
        string.Create(
            CultureInfo.CurrentCulture,
            $"Provide {area_mm2:0.#} mm² of anchored bottom bars in {( left ? LeftEndBars : RightEndBars )}." );
}
