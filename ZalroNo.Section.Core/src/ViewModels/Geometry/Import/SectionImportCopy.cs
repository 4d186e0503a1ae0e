/*
 * Holds the fixed wording and the count-aware sentences the engineer sees while a drawing is
 * imported, checked and reported on. The constants are used as they stand. The methods take a
 * count or an already formatted name and pick singular or plural wording from it, so callers pass
 * raw numbers and never build the English themselves.
 */
namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// The words the engineer is shown for checking a drawing against its own report.
/// </summary>
public static class SectionImportCopy
{
    /// <summary>
    /// Pairs of display text and file pattern separated by bars, in the form Windows file dialogs
    /// expect; the first pair accepts both DWG and DXF.
    /// </summary>
    public const string DrawingFilter =
        "CAD drawings (*.dwg;*.dxf)|*.dwg;*.dxf|" +
        "AutoCAD drawing (*.dwg)|*.dwg|" +
        "Drawing exchange (*.dxf)|*.dxf|" +
        "All files (*.*)|*.*";
    public const string BrowseTitle = "Import a drawing";

    public const string PreviewEmpty =
        "No drawing yet. Choose a DWG or DXF file on the left.";

    public const string UnitNotStated =
        "This drawing does not say what unit its coordinates are in. Choose one.";

    public const string UnitAsTheDrawingStates = "As the drawing states";

    /// <summary>
    /// Said to the engineer when the outline in the drawing is open, so no section can be
    /// produced from it.
    /// </summary>
    public const string InAnOutlineThatDoesNotClose =
        "The outline in this drawing does not close, so there is no section to import. " +
        "Close it in the drawing, then choose the file again. " +
        "The drawing report names the open outline.";

    /// <summary>
    /// Kept private so every NothingClosed sentence opens with the same words and only the tail
    /// depends on the count.
    /// </summary>
    private const string NothingClosedSentence =
        "No closed boundary was found on the layers being read.";

    public static string UnitDeclared(string unitName) => $"The drawing states {unitName}.";

    public static string UnitAssumed(string unitName) =>
        $"The drawing states no unit. Reading it as {unitName}.";

    /// <summary>
    /// Zero rejections gives the bare sentence and one adds the singular tail. Any other count,
    /// such as 3, gives '... 3 boundaries were not read - the drawing report says why.' A negative
    /// count would also fall to this last arm.
    /// </summary>
    public static string NothingClosed(int rejectionCount) => rejectionCount switch
    {
        0 => NothingClosedSentence,
        1 => $"{NothingClosedSentence} 1 boundary was not read - the drawing report says why.",
        var n => $"{NothingClosedSentence} {n} boundaries were not read - the drawing report says why.",
    };

    public static string IncludeSetAsideRegions(int count) =>
        $"Include {count} region{(count == 1 ? "" : "s")} set aside as not looking like a section";

    /// <summary>
    /// Forms the plural by swapping the ending after 'boundar', so 1 gives '1 boundary' and 2 gives
    /// '2 boundaries'; zero reads as plural.
    /// </summary>
    public static string BoundariesRefused(int count) =>
        $"{count} boundar{(count == 1 ? "y" : "ies")}";

    /// <summary>
    /// The verbs follow the count too: 1 reads '1 entity is drawn ... and was not read', and 5
    /// reads '5 entities are drawn ... and were not read'.
    /// </summary>
    public static string EntitiesDrawnDashed(int count) =>
        $"{count} entit{(count == 1 ? "y is" : "ies are")} drawn with a broken line and " +
        $"{(count == 1 ? "was" : "were")} not read.";

    /// <summary>
    /// The pronoun follows the count as well, 'it' for one outline and 'them' for any other number.
    /// </summary>
    public static string BoundariesCutShort(int count) =>
        $"{count} outline{(count == 1 ? " is" : "s are")} drawn cut off at a broken line, " +
        "so nothing inside " +
        $"{(count == 1 ? "it" : "them")} was sectioned.";

    public static string StrandsOutsideEveryOutline(int count) =>
        $"{count} strand-sized circle{(count == 1 ? "" : "s")} " +
        $"{(count == 1 ? "is drawn" : "are drawn")} outside every section outline and " +
        $"{(count == 1 ? "was" : "were")} not read.";

    public const string DiagnosticsTitle = "What the drawing read as";

    /// <summary>
    /// Shown when the report has nothing to say: every boundary was read and every layer
    /// contributed to a region.
    /// </summary>
    public const string NothingToReport =
        "Every boundary on the layers being read was read, and every layer put something " +
        "into a region.";

    public const string RefusalsHeading = "Boundaries not read";

    public const string EmptyLayersHeading = "Layers nothing was read from";

    public const string EmptyLayersNote =
        "Dimensions, hatching and title blocks land here, and so does the layer of any " +
        "outline that was not read.";

    public const string PassedHeading = "Passed over";

    public const string UnstatedStrandSizesHeading = "Strands at a new tendon's size";

    /// <summary>
    /// The geometry readout's sentence, built from already formatted values.
    /// </summary>
    public static string GeometrySummary(
        string width, string height, string area, string secondMoment) =>
        $"{width} × {height} mm     Concrete area = {area} mm²     I = {secondMoment} ×10⁶ mm⁴";
}
