using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Localization;

/// <summary>
/// User-facing text for <b>cover</b>: the cover column's tooltips, Fix cover, Set cover exactly, and the moves they
/// make.
/// </summary>
public static class ReinforcementCoverStrings
{
    /// <summary>The Fix cover chip's label.</summary>
    public const string FixCoverChipLabel = "Fix cover";

    /// <summary>The chip's tooltip when it is ready.</summary>
    public const string FixCoverTooltipReady = "Fix cover";

    /// <summary>
    /// Why Fix cover does not move a strand the producer's tests cover: it says what the move would cost.
    /// </summary>
    public const string FixCoverGivesUpTestEvidence =
        "Moving a strand makes the pattern Modified: the producer's tests then no longer cover its spacing (EC2 8.10.1.2(1)) " +
        "or splitting cover (EN 1168 §4.3.1.2.2).";

    public const string CoverViolationCaption = "Cover violation";

    public const string FixBarButtonLabel = "Fix";

    public const string IgnoreBarButtonLabel = "Ignore";

    public const string CastAtSawnFace =
        "The saw left this strand short of splitting cover to the sawn face. It was cast before the slab was sawn, " +
        "so Fix cover leaves it where it is.";

    public const string SetCoverExactlyLabel = "Set cover exactly";

    public const string SetCoverExactlyTooltip = "Moves every bar onto the specified cover, links allowed for. Bars already clearing it move too.";

    public const string ShowCoverCheckboxLabel = "Cover to bars (mm)";

    /// <summary>The cover column's tooltip for a bar.</summary>
    public const string CoverColumnTooltip =
        "Clear cover to the nearest concrete face. Editing moves the bar.";

    /// <summary>The cover column's tooltip for a prestressing element.</summary>
    public const string StrandCoverColumnTooltip =
        "Clear cover to the nearest concrete face. Editing moves the strand.";

    public static string CoverColumnTooltipFor(ElementKind kind) => kind switch
    {
        ElementKind.Rebar => CoverColumnTooltip,
        _               => StrandCoverColumnTooltip,
    };

    /// <summary>
    /// The cover column's tooltip for a hollow core strand, whose faces owe different covers.
    /// </summary>
    public const string HollowCoreStrandCoverColumnTooltip =
        "Clear cover to the nearest concrete face. A hollow core slab's faces owe different covers, so move the strand with X and Y.";

    public const string TendonCoverNotChecked = "Tendon durability cover is not checked under this national annex.";

    public const string LinkCoverIsSetOnTheShearPage = "Set on the Shear page";

    public static string FixCoverSetsTheLinkToItsRequirement(double required_mm) =>
        FormattableString.Invariant($"Sets the link's cover to Required, {required_mm:0.#} mm.");

    /// <summary>
    /// What the chip reads when Fix cover has nothing to do, naming where the governing cover is set.
    /// </summary>
    public static string FixCoverHasNothingToMove(string? governing) =>
        "Fix cover moves bars and tendons, and none of them is short of cover."
        + (governing is null ? "" : $" Set the cover of the {governing} where it is entered.");

    /// <summary>
    /// What reads for a splitting cover shortfall that passes on the producer's tests.
    /// </summary>
    public static string SplittingCoverUnderTestEvidence(string shortfall) =>
        $"Splitting cover {shortfall} passes on the producer's tests.";

    /// <summary>The source of a layout: the producer's when a manufacturer is named, else the published one.</summary>
    public static string PublishedLayout(string? manufacturer, string rung) =>
        manufacturer is null ? $"the published {rung}" : $"the producer's {rung}";

    /// <summary>A producer's own stated layout.</summary>
    public static string StatedLayout(string producer) => $"{producer}'s stated layout";

    /// <summary>A piece, the hollow core face it is read against, and the clause that sets its cover.</summary>
    public static string HollowCoreFaceLabel(string piece, HollowCoreFace face, string? clause) =>
        $"{piece}, {face.Match(exposed: () => "exposed face", joint: () => "joint face", core: () => "core face", sawn: () => "sawn face")} ({clause})";

    /// <summary>
    /// The cover of a hollow core strand: both figures where the exposed faces owe at least half a millimetre more
    /// than the other faces, otherwise one.
    /// </summary>
    public static string HollowCoreStrandCover(double exposedMm, double everyFaceMm) =>
        exposedMm - everyFaceMm >= 0.5
            ? FormattableString.Invariant($"{exposedMm:F0} mm cover at the soffit and top and {everyFaceMm:F0} mm at the other faces")
            : Cover(everyFaceMm);

    public static string NoPositionNearThisBar(ElementKind kind, double coverMm) =>
        NoPositionNearThisBar(kind, Cover(coverMm));

    public static string NoPositionNearThisBar(ElementKind kind, string cover) =>
        $"No position near this {ReinforcementValidationStrings.PieceNoun(kind)} has {cover}. Move it with X and Y.";

    public static string NoPositionInSection(ElementKind kind, double coverMm, double diameterMm) =>
        NoPositionInSection(kind, Cover(coverMm), diameterMm);

    public static string NoPositionInSection(ElementKind kind, string cover, double diameterMm) =>
        $"No position in this section has {cover} for a Ø{DisplayFormat.AsBarDiameter(diameterMm)} {ReinforcementValidationStrings.PieceNoun(kind)}.";

    public static string BlockedByANeighbour(double coverMm) =>
        BlockedByANeighbour(Cover(coverMm));

    public static string BlockedByANeighbour(string cover) =>
        $"The nearest position with {cover} is too close to other reinforcement. Move it with X and Y.";

    public static string ShortAtTheSawnFace(string shortfalls, int strands) =>
        "Splitting cover at the sawn face: " + shortfalls + ". "
        + (strands == 1
            ? "The strand was cast before the slab was sawn, so Fix cover leaves it where it is."
            : "The strands were cast before the slab was sawn, so Fix cover leaves them where they are.");

    public static string Refusal(BarCoverRefusal refusal, string cover, double diameterMm) =>
        refusal.Reason.Match(
            placed: (_, _) => string.Empty,
            alreadyAtThisCover: () => string.Empty,
            noPositionInSection: () => NoPositionInSection(refusal.Kind, cover, diameterMm),
            noPositionNearThisBar: () => NoPositionNearThisBar(refusal.Kind, cover),
            blockedByANeighbour: () => BlockedByANeighbour(cover),
            castAtSawnFace: () => CastAtSawnFace);

    public static string Cover(double coverMm) => FormattableString.Invariant($"{coverMm:F0} mm cover");

    public static string SlabLayerBlockedByLayer(CoordinateConvention convention, double coverMm, double blockerDepthY_mm) =>
        FormattableString.Invariant(
            $"{coverMm:F0} mm cover here clashes with the layer at {ReinforcementValidationStrings.DepthPhrase(convention, blockerDepthY_mm)}.");

    public static string MinCoverShortfall(double coverMm, double requiredMm) =>
        FormattableString.Invariant($"Cover {coverMm:F0} mm < {requiredMm:F0} mm required");

    public static string ShortOfTheDepthUnderTheLink(double coverMm, ElementKind kind, CoverMinimum.UnderTheLink link) =>
        FormattableString.Invariant(
            $"Cover to the {ReinforcementValidationStrings.PieceNoun(kind)} {coverMm:F0} mm < {link.Mm:F0} mm: link $c_{{nom}}$ {link.LinkNominalCover_mm:F0} mm + Ø{DisplayFormat.AsBarDiameter(link.LinkDiameter_mm)} link");

    public static string SweepMovedSomeBars(int movedCount, int refusedCount, IReadOnlyCollection<ElementKind> kinds) =>
        refusedCount == 0
            ? string.Empty
            : FormattableString.Invariant(
                $"Moved {movedCount} of {movedCount + refusedCount} {ReinforcementValidationStrings.PiecesNoun(movedCount + refusedCount, kinds)} to their required cover. {refusedCount} could not be moved.");

    public static string SetCoverMovedSomeBars(int movedCount, int refusedCount, IReadOnlyCollection<ElementKind> kinds) =>
        refusedCount == 0
            ? string.Empty
            : FormattableString.Invariant(
                $"Moved {movedCount} of {movedCount + refusedCount} {ReinforcementValidationStrings.PiecesNoun(movedCount + refusedCount, kinds)} to the specified cover. {refusedCount} could not be moved.");

    public static string SweepMovedLayers(int movedCount, int refusedCount) =>
        refusedCount != 0
            ? FormattableString.Invariant(
                $"Moved {movedCount} of {movedCount + refusedCount} layers to the required cover. {refusedCount} could not be moved.")
            : FormattableString.Invariant(
                $"Moved {movedCount} {(movedCount == 1 ? "layer" : "layers")} to the required cover.");

    public static string LayersNowReadFromTheOtherFace(int flippedCount) =>
        flippedCount == 1
            ? "1 layer now reads from the other face; its cover is measured from there."
            : FormattableString.Invariant(
                $"{flippedCount} layers now read from the other face; their cover is measured from there.");

    public static string RowOverlapMessage(CoordinateConvention convention, double newY) =>
        FormattableString.Invariant(
            $"Cannot place row at {ReinforcementValidationStrings.VerticalAxis(convention)} = {newY:F1} mm: its bars would overlap existing reinforcement. Move it to a clear depth.");

    public static string RowDoesNotFitMessage(CoordinateConvention convention, double newY) =>
        FormattableString.Invariant(
            $"Cannot place row at {ReinforcementValidationStrings.VerticalAxis(convention)} = {newY:F1} mm: its bars would not fit there. Move it to a clear depth.");

    public static string RowTooCloseMessage(CoordinateConvention convention, double newY) =>
        FormattableString.Invariant(
            $"Cannot place row at {ReinforcementValidationStrings.VerticalAxis(convention)} = {newY:F1} mm: its bars would sit too close to existing reinforcement. Move it to a clear depth.");

    public static string RowRejectedMessage(CoordinateConvention convention, double newY, GeometryProblem.Cause? sharedCause) =>
        sharedCause switch
        {
            GeometryProblem.Cause.Overlap  => RowOverlapMessage(convention, newY),
            GeometryProblem.Cause.TooClose => RowTooCloseMessage(convention, newY),
            _                              => RowDoesNotFitMessage(convention, newY),
        };

    public static string ConsentTitle(bool moveInward, int count, IReadOnlyCollection<ElementKind> kinds)
    {
        var pieces = ReinforcementValidationStrings.PiecesNoun(count, kinds);
        return moveInward
            ? $"Move the {pieces} inward to satisfy cover?"
            : $"Move the {pieces} outward to the new cover?";
    }

    public static string ConsentSubtitle(bool moveInward, int count, IReadOnlyCollection<ElementKind> kinds)
    {
        var affected = ConsentAffectedCount(count, kinds);
        var sits = count == 1 ? "sits" : "sit";
        var them = count == 1 ? "it" : "them";
        return moveInward
            ? $"{affected} now {sits} closer to the edge than the required cover. "
              + $"Moving {them} keeps the section compliant; keeping {them} in place leaves a violation indicator."
            : $"{affected} {sits} deeper than the required cover. "
              + $"Moving {them} outward maximizes lever arm; keeping {them} in place leaves the existing layout.";
    }

    public static string ConsentAffectedLabel(int count, IReadOnlyCollection<ElementKind> kinds)
    {
        var pieces = ReinforcementValidationStrings.PiecesNoun(count, kinds);
        return char.ToUpperInvariant(pieces[0]) + pieces.Substring(1) + " affected";
    }

    public static string ConsentAffectedCount(int count, IReadOnlyCollection<ElementKind> kinds) =>
        $"{count} {ReinforcementValidationStrings.PiecesNoun(count, kinds)}";

    /// <summary>The label for the required cover of one piece.</summary>
    public static string RequiredCoverLabel(DesignCodes.Eurocode2.Durability.CoverPiece piece) => piece.Match(
        bar: () => "Required cover to the bar,",
        link: () => "Required cover to the link,",
        tendon: () => "Required cover to the tendon,",
        none: () => "Required cover,");

    /// <summary>
    /// Where the cover of a piece is set when it is not set on this row: a link at its own cover is set on the Shear
    /// page.
    /// </summary>
    public static string WhereTheCoverIsSet(DesignCodes.Eurocode2.Durability.CoverPiece piece, bool linkSitsAtItsOwnCover)
        => piece.Match(
            bar: () => null,
            link: () => linkSitsAtItsOwnCover ? LinkCoverIsSetOnTheShearPage : null,
            tendon: () => null,
            none: () => null);

    /// <summary>
    /// Surfaced to the engineer when a required cover changes, in whole millimetres.
    /// </summary>
    public static string CoverDemandIncreased(double previousMm, double currentMm) =>
        $"Cover demand increased from {RequiredCover(previousMm)} to {RequiredCover(currentMm)}.";

    public static string CoverDemandDecreased(double previousMm, double currentMm) =>
        $"Cover demand decreased from {RequiredCover(previousMm)} to {RequiredCover(currentMm)}.";

    public static string RequiredCover(double coverMm)
    {
        // Rounded before it is printed.
        var whole = CoverRequirementChangeDetector.WholeMillimetresAsPrinted(coverMm);
        return FormattableString.Invariant($"{whole:F0} mm");
    }
}
