namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>Every user-facing string of the Quick Patterns editors: the pattern names, the entry
/// tooltip and the editor rows.</summary>
public static class QuickPatternsCopy
{
    public const string TopBarsRow = "Top bars";
    public const string BottomBarsRow = "Bottom bars";
    /// <summary>
    /// The two labels split the corner bars: this row counts them, so the side-bar row asks only
    /// for bars between corners.
    /// </summary>
    public const string PerimeterTopAndBottomBarsRow = "Top and bottom bars (incl. corners)";
    public const string SideBarsRow = "Side bars between corners";
    /// <summary>
    /// Same split as the perimeter rows: corners are counted along b, so the h row excludes them.
    /// </summary>
    public const string BarsAlongBRow = "Bars along b (incl. corners)";
    public const string BarsAlongHRow = "Bars along h between corners";
    /// <summary>
    /// Diameters drops trailing zeros, so 12 mm reads "Ø12" and 12.5 mm reads "Ø12.5".
    /// </summary>
    public const string DiameterRow = "Diameter (mm)";
    public const string BottomDiameterRow = "Bottom diameter (mm)";
    public const string TopDiameterRow = "Top diameter (mm)";
    public const string NumberOfBarsRow = "Number of bars";
    public const string SlabTopBarsRow = "Slab top bars";
    public const string WebBarsRow = "Web bars";
    public const string FlangeBottomBarsRow = "Flange bottom bars";

    public const string CircularPerimeterPattern  = "Circular Perimeter";
    public const string OutlinePerimeterPattern   = "Outline Perimeter";
    public const string TSectionBeamPattern       = "T-Section Beam";
    public const string InvertedTBeamPattern      = "Inverted T Beam";
    public const string FourCornerPattern         = "4 Corner";
    public const string SimpleBeamPattern         = "Simple Beam";
    public const string PerimeterPattern          = "Perimeter";
    public const string MultiLayerPattern         = "Multi-layer";
    public const string SlabStripPattern          = "Slab Strip";
    public const string VerticalStackPattern      = "Vertical Stack";

    /// <summary>
    /// The pattern list here is literal text, not built from the pattern constants, so renaming a
    /// pattern leaves this unchanged.
    /// </summary>
    public const string EntryToolTip = "Insert a pre-built reinforcement layout (4 Corner, Beam, Perimeter, Slab Strip, ...)";

    /// <summary>Why the Edit Quick Patterns reveal is missing, on a hollow-core slab.</summary>
    public const string NoPatternForAHollowCoreSlab = "Quick patterns are laid out on the bounding box or on a ring.";
    /// <summary>The Reinforcement editor's empty-state line, when at least one pattern can be inserted.</summary>
    public const string EmptyStateWithPatterns = "Add one at a time, or start from a Quick Pattern";
    /// <summary>
    /// The headline keeps at most one decimal of cover, so 37.5 stays "37.5" and 40 prints "40".
    /// </summary>
    public const string CoverToBarsLabel = "Cover to bars (mm)";
    public const string LinkCoverLabel = "Link cover (mm)";
    /// <summary>
    /// FollowsTheSection writes its own "(set on Shear)" text, so editing this string does not
    /// change the headline.
    /// </summary>
    public const string LinkCoverIsSetOnTheShearPage = "Set on the Shear page";
    public const string ChangeThePattern = "Change";

    /// <summary>The diameter readout or label: "Ø12" for an even run, "Ø8 top, Ø12 bottom" for a tapered one.</summary>
    public static string Diameters(double bottom_mm, double top_mm) =>
        bottom_mm == top_mm ? $"Ø{bottom_mm:0.##}" : $"Ø{top_mm:0.##} top, Ø{bottom_mm:0.##} bottom";

    /// <summary>The headline above a pattern's editor, the cover word for the wrap-cover patterns and
    /// the link-cover word for the 4-corner pattern.</summary>
    public static string FollowsTheSection(string patternName, double cover_mm, bool coverIsTheLinks,
        double bottomDiameter_mm, double topDiameter_mm, int barsSkipped) =>
        $"{patternName}, {(coverIsTheLinks ? $"link cover {cover_mm:0.#} (set on Shear)" : $"cover to bars {cover_mm:0.#}")}, {Diameters(bottomDiameter_mm, topDiameter_mm)}, follows the section" +
        (barsSkipped == 0 ? "" : ", " + SkippedWhereYouAddedYourOwn(barsSkipped));

    /// <summary>
    /// Only reached with a nonzero count, since FollowsTheSection appends nothing at 0; a count of
    /// 1 takes the singular, and 3 gives "3 bars skipped where you added your own".
    /// </summary>
    private static string SkippedWhereYouAddedYourOwn(int count) =>
        count == 1 ? "1 bar skipped where you added your own" : $"{count} bars skipped where you added your own";

    /// <summary>The line when the geometry fits the pattern but every requested count is 0.</summary>
    public static string PlacesNoBars(string patternName) =>
        patternName + " places no bars at these counts. Set a bar count above 0.";

    /// <summary>The total reinforcement area underneath a pattern editor.</summary>
    public static string TotalAreaSummary(double area_mm2) => $"As = {area_mm2:F0} mm²";
}
