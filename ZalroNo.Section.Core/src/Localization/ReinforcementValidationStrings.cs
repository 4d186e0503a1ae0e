/*
 * Builds the English text shown for reinforcement placement problems: short tooltips, count lines,
 * per-pair messages and a one-line summary of a whole list of geometry problems. Every method is
 * static and stateless; callers pass the coordinate convention, problem lists and piece labels in,
 * and get a finished string back. Coordinates and counts go through the invariant culture, so
 * decimals always print with a point. The summary path sorts problems by cause, collapses
 * duplicate pairs and pieces, then renders each cause by name for a few pieces or as a count for
 * many, using the same MaxNamedPairs limit as the pair message builders.
 */
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Localization;

public static class ReinforcementValidationStrings
{
    /// <summary>
    /// Largest number of pairs or pieces that messages name one by one; above it, or when not every
    /// pair is supplied, a count form is used instead.
    /// </summary>
    public const int MaxNamedPairs = 2;
    public const string OutsideTooltip = "Outside section bounds";
    public const string AllBarsWouldOverlap = "All bars would overlap existing bars";
    public const string BarTooltipLinkClash = "Clashes with the shear links";
    public const string RowTooltipWithinRowOverlap = "Bars within this row overlap";
    public const string AllBarsWouldBeTooClose = "Every bar would sit too close to another bar";
    public const string NoBarFits = "No bar fits at this position";
    public const string PlacementWouldOverlap = "Would overlap another reinforcement piece";
    public const string PlacementWouldBeOutside = "Would be outside the section";
    public const string PlacementWouldBeInAVoid = "It would sit in a void, where there is no concrete";
    public const string PlacementWouldClashWithLink = "Would clash with the shear links";
    public const string SlabPrestressSpacingMustBePositive = "The strand spacing must be greater than zero";
    public const string SlabPrestressAreaMustBePositive = "The strand area must be greater than zero";
    public const string SlabPrestressInitialStressMustBePositive = "The initial stress must be greater than zero";
    public const string SlabPrestressDiameterMustBePositive = "The strand diameter must be greater than zero";
    private const string SummaryPrefix = "Invalid reinforcement placement: ";
    private const string CauseSeparator = "; ";
    public const string NoClearSpaceForBar = "No clear space to add a bar";
    public const string NoCommonBarGetsItsCover = "No common bar size gets the cover it needs there.";
    public const string NoClearSpaceForLayer = "No clear space to add a layer";
    public const string NoClearSpaceForStrandLayer = "No clear space to add a strand layer";
    public const string MoveOutsidePiecesToCover = "Move to cover";
    public const string RemoveOutsidePieces = "Remove";
    public const string StrandsHaveNoDiameter = "The strands have no diameter";

    /// <summary>
    /// Clearance figure from PlacementEnvironment, spliced into every "less than … apart" and cover
    /// message so they all quote the same value.
    /// </summary>
    private static string Floor => PlacementEnvironment.MinimumClearanceText;

    internal static string HorizontalAxis(CoordinateConvention c) => DisplayAxes.For(c).Horizontal.Letter;
    internal static string VerticalAxis(CoordinateConvention c) => DisplayAxes.For(c).Vertical.Letter;
    /// <summary>
    /// Rounds the depth to whole millimetres, so 42.6 prints as "43 mm" after the vertical axis
    /// letter.
    /// </summary>
    internal static string DepthPhrase(CoordinateConvention c, double depthY_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{VerticalAxis(c)} = {depthY_mm:F0} mm");

    public static string RowTooltipWithinRow => $"Bars within this row are less than {Floor} apart";
    /// <summary>
    /// Formats one point as "(H x, V y)" with the convention's axis letters and one decimal, so
    /// 12.34 prints as 12.3.
    /// </summary>
    public static string BarCoord(CoordinateConvention c, double x, double y) =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "({0} {1:F1}, {2} {3:F1})",
            HorizontalAxis(c), x, VerticalAxis(c), y);

    public static string PairTooClose(
        CoordinateConvention c, double x1, double y1, double x2, double y2,
        ElementKind kind = ElementKind.Rebar) =>
        $"{PiecesSubject(kind)} at {BarCoord(c, x1, y1)} and {BarCoord(c, x2, y2)} are less than {Floor} apart";

    public static string ClearanceProblemCount(int count) =>
        ClearanceProblemCount(count, ElementKind.Rebar);

    public static string ClearanceProblemCount(int count, ElementKind kind) =>
        count == 1
            ? $"1 {PieceNoun(kind)} clearance problem detected"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} {PieceNoun(kind)} clearance problems detected");

    public static string OutsideCount(int count, ElementKind kind) =>
        count == 1
            ? $"1 {PieceNoun(kind)} outside section bounds"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} {PieceNoun(kind)}s outside section bounds");

    /// <summary>
    /// Clearance counterpart of BuildOverlapMessage: names each pair when there are few enough and
    /// all of them are given, otherwise reports only the count.
    /// </summary>
    public static string BuildClearanceMessage(
        CoordinateConvention c,
        IReadOnlyList<(double X1, double Y1, double X2, double Y2)> barPairs,
        int totalPairs,
        ElementKind kind = ElementKind.Rebar)
    {
        // No problem pairs means no message; callers get an empty string rather than a count of
        // zero.
        if (totalPairs == 0)
            return string.Empty;

        // With MaxNamedPairs at 2, three pairs give "3 bar clearance problems detected"; two pairs
        // with only one listed also fall back to the count, so a message never names some pairs
        // and hides the rest.
        if (totalPairs > MaxNamedPairs || barPairs.Count != totalPairs)
            return ClearanceProblemCount(totalPairs, kind);

        // Two listed pairs become two sentences joined by ". ", each from PairTooClose.
        return string.Join(". ", barPairs.Select(p => PairTooClose(c, p.X1, p.Y1, p.X2, p.Y2, kind)));
    }

    public static string PairOverlap(
        CoordinateConvention c, double x1, double y1, double x2, double y2,
        ElementKind kind = ElementKind.Rebar) =>
        $"{PiecesSubject(kind)} at {BarCoord(c, x1, y1)} and {BarCoord(c, x2, y2)} overlap";

    public static string OverlapProblemCount(int count) =>
        OverlapProblemCount(count, ElementKind.Rebar);

    public static string OverlapProblemCount(int count, ElementKind kind) =>
        count == 1
            ? $"1 {PieceNoun(kind)} overlap detected"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} {PieceNoun(kind)} overlaps detected");

    public static string BuildOverlapMessage(
        CoordinateConvention c,
        IReadOnlyList<(double X1, double Y1, double X2, double Y2)> barPairs,
        int totalPairs,
        ElementKind kind = ElementKind.Rebar)
    {
        // Same rules as BuildClearanceMessage: zero pairs gives an empty string, too many or
        // partly listed pairs give the count form.
        if (totalPairs == 0)
            return string.Empty;

        if (totalPairs > MaxNamedPairs || barPairs.Count != totalPairs)
            return OverlapProblemCount(totalPairs, kind);

        return string.Join(". ", barPairs.Select(p => PairOverlap(c, p.X1, p.Y1, p.X2, p.Y2, kind)));
    }

    public static string NoCoverCount(int count, ElementKind kind)
        => count == 1
            ? $"1 {PieceNoun(kind)} with less than {Floor} of concrete cover"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} {PieceNoun(kind)}s with less than {Floor} of concrete cover");

    public static string LinkClashCount(int count, ElementKind kind)
        => count == 1
            ? $"1 {PieceNoun(kind)} clashing with the shear links"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} {PieceNoun(kind)}s clashing with the shear links");

    /// <summary>
    /// The pronoun follows the count ("it" for one, "them" otherwise), but overlap and too-close
    /// always say "them", since they involve two pieces. A cause not listed makes the switch
    /// expression throw.
    /// </summary>
    public static string PlacementRemedy(GeometryProblem.Cause cause, int count)
    {
        var piece = count == 1 ? "it" : "them";
        return cause switch
        {
            GeometryProblem.Cause.Outside => $"Move {piece} inside the section",
            GeometryProblem.Cause.LinkClash => $"Move {piece} inside the links",
            GeometryProblem.Cause.NoCover => $"Move {piece} further from the concrete surface",
            GeometryProblem.Cause.Overlap or
            GeometryProblem.Cause.TooClose => "Move them apart"
        };
    }

    /// <summary>
    /// Only the four listed kinds are mapped; any other value makes the switch expression throw,
    /// and so does every method that names a piece.
    /// </summary>
    public static string PieceNoun(ElementKind kind) => kind switch
    {
        ElementKind.Rebar => "bar",
        ElementKind.Strand => "strand",
        ElementKind.Duct => "duct",
        ElementKind.Link => "shear link"
    };

    /// <summary>
    /// Capitalises the first letter and adds "s": "bar" gives "Bars", "shear link" gives "Shear
    /// links".
    /// </summary>
    public static string PiecesSubject(ElementKind kind) => $"{char.ToUpperInvariant(PieceNoun(kind)[0])}{PieceNoun(kind)[1..]}s";

    /// <summary>
    /// One distinct kind gives its noun, pluralised unless count is 1; mixed kinds, or an empty
    /// collection, give the generic "reinforcement pieces".
    /// </summary>
    public static string PiecesNoun(int count, IReadOnlyCollection<ElementKind> kinds) =>
        kinds.Distinct().Count() == 1
            ? count == 1 ? PieceNoun(kinds.First()) : $"{PieceNoun(kinds.First())}s"
            : "reinforcement pieces";

    public static string BarTooltipSingle(
        CoordinateConvention c, ElementKind partnerKind,
        double partnerX, double partnerY) =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "Less than {0} clear of the {1} at {2} {3:F1}, {4} {5:F1}",
            Floor, PieceNoun(partnerKind), HorizontalAxis(c), partnerX, VerticalAxis(c), partnerY);

    public static string BarTooltipMany(int count, IReadOnlyCollection<ElementKind> partnerKinds)
        => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Less than {Floor} clear of {count} {PiecesNoun(count, partnerKinds)}");

    public static string BarTooltipOverlapSingle(
        CoordinateConvention c, ElementKind partnerKind,
        double partnerX, double partnerY) =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "Overlaps the {0} at {1} {2:F1}, {3} {4:F1}",
            PieceNoun(partnerKind), HorizontalAxis(c), partnerX, VerticalAxis(c), partnerY);

    public static string BarTooltipOverlapMany(int count, IReadOnlyCollection<ElementKind> partnerKinds)
        => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Overlaps {count} {PiecesNoun(count, partnerKinds)}");

    public static string BarTooltipNoCover => $"Less than {Floor} of concrete cover";

    public static string RowTooltipOtherRow(CoordinateConvention c, double z) =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "Less than {0} clear of the row at {1} {2:F1}", Floor, VerticalAxis(c), z);

    /// <summary>
    /// Lists every given row depth, comma separated, each with the vertical axis letter and one
    /// decimal; nothing limits how many rows are listed.
    /// </summary>
    public static string RowTooltipOtherRows(CoordinateConvention c, IEnumerable<double> zs) =>
        $"Less than {Floor} clear of rows at " +
        string.Join(", ", zs.Select(z => string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "{0} {1:F1}", VerticalAxis(c), z)));

    public static string RowTooltipOverlapOtherRow(CoordinateConvention c, double z) =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "Overlaps the row at {0} {1:F1}", VerticalAxis(c), z);

    public static string RowTooltipOverlapOtherRows(CoordinateConvention c, IEnumerable<double> zs) =>
        "Overlaps rows at " + string.Join(", ", zs.Select(z => string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "{0} {1:F1}", VerticalAxis(c), z)));

    public static string WouldOverlapCount(int count) =>
        count == 1
            ? "1 bar would overlap existing bars"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} bars would overlap existing bars");

    public static string WouldBeTooCloseCount(int count) =>
        count == 1
            ? $"1 bar would be closer than {Floor} to another bar"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} bars would be closer than {Floor} to another bar");

    public static string WouldNotFitCount(int count) =>
        count == 1
            ? "1 bar would not fit here"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} bars would not fit here");

    /// <summary>
    /// Only overlap and too-close have their own "all bars" wording; a null or any other shared
    /// cause falls back to the generic NoBarFits.
    /// </summary>
    public static string NoneFit(GeometryProblem.Cause? shared) => shared switch
    {
        GeometryProblem.Cause.Overlap => AllBarsWouldOverlap,
        GeometryProblem.Cause.TooClose => AllBarsWouldBeTooClose,
        _ => NoBarFits
    };

    /// <summary>
    /// Same cause mapping as NoneFit, applied to the count forms, so a null shared cause gives "N
    /// bars would not fit here".
    /// </summary>
    public static string WouldNotPlaceCount(int count, GeometryProblem.Cause? shared) => shared switch
    {
        GeometryProblem.Cause.Overlap => WouldOverlapCount(count),
        GeometryProblem.Cause.TooClose => WouldBeTooCloseCount(count),
        _ => WouldNotFitCount(count)
    };

    public static string WouldNotPlaceCountAndBeSkipped(int count, GeometryProblem.Cause? shared)
        => WouldNotPlaceCount(count, shared) + " and will be skipped";

    public static string PlacementWouldHaveNoCover =>
        $"Would leave less than {Floor} of concrete cover";

    public static string PlacementWouldBeTooClose =>
        "Increase the clear distance between bars to at least " + Floor;

    /// <summary>
    /// When the governing cause is Outside and every Outside problem lies in a void, the more
    /// specific void message wins; otherwise the governing cause picks the text through ForCause.
    /// </summary>
    public static string ForPlacement(IReadOnlyList<GeometryProblem> problems)
        => GeometryProblem.Governing(problems) == GeometryProblem.Cause.Outside &&
           problems.OfType<GeometryProblem.Outside>().All(outside => outside.InAVoid)
            ? PlacementWouldBeInAVoid
            : ForCause(GeometryProblem.Governing(problems));

    /// <summary>
    /// One short message per cause, all five causes covered; an unlisted value makes the switch
    /// expression throw.
    /// </summary>
    public static string ForCause(GeometryProblem.Cause cause) => cause switch
    {
        GeometryProblem.Cause.Outside => PlacementWouldBeOutside,
        GeometryProblem.Cause.LinkClash => PlacementWouldClashWithLink,
        GeometryProblem.Cause.NoCover => PlacementWouldHaveNoCover,
        GeometryProblem.Cause.Overlap => PlacementWouldOverlap,
        GeometryProblem.Cause.TooClose => PlacementWouldBeTooClose
    };

    /// <summary>
    /// Groups problems by cause, renders each non-empty group as one segment, and joins the
    /// segments after SummaryPrefix in a fixed order: overlap, too close, outside, in a void, no
    /// cover.
    /// </summary>
    public static string Summarize(IReadOnlyList<GeometryProblem> problems, PlacementPieceLabels labels)
    {
        // Overlap and too-close problems can report the same pair from both ends, so DistinctPairs
        // keeps one entry per unordered pair of ids.
        var overlaps = DistinctPairs(
            problems.OfType<GeometryProblem.Overlap>().Select(p => (p.PieceId, p.Kind, p.OtherId, p.OtherKind)));
        var tooClose = DistinctPairs(
            problems.OfType<GeometryProblem.TooClose>().Select(p => (p.PieceId, p.Kind, p.OtherId, p.OtherKind)));
        // Outside problems are split by InAVoid, so pieces in a void get their own wording,
        // separate from pieces beyond the outline.
        var outside = GeometryProblem.DistinctPieces(
            problems.OfType<GeometryProblem.Outside>().Where(p => !p.InAVoid))
            .Select(p => (p.PieceId, p.Kind)).ToList();
        var inAVoid = GeometryProblem.DistinctPieces(
            problems.OfType<GeometryProblem.Outside>().Where(p => p.InAVoid))
            .Select(p => (p.PieceId, p.Kind)).ToList();
        var noCover = GeometryProblem.DistinctPieces(problems.OfType<GeometryProblem.NoCover>())
            .Select(p => (p.PieceId, p.Kind)).ToList();

        // Holds one text segment per cause; at most five are ever added, one per group.
        var causes = new List<string>(capacity: MaxNamedPairs * 2);

        if (overlaps.Count > 0)
            causes.Add(PairSegment(overlaps, labels, "overlap", OverlapProblemCount));
        if (tooClose.Count > 0)
            causes.Add(PairSegment(tooClose, labels, $"are less than {Floor} apart", ClearanceProblemCount));
        if (outside.Count > 0)
            causes.Add(PieceSegment(outside, labels, "outside section bounds"));
        if (inAVoid.Count > 0)
            causes.Add(PieceSegment(inAVoid, labels, "in a void, where there is no concrete"));
        if (noCover.Count > 0)
            causes.Add(PieceSegment(noCover, labels, $"with less than {Floor} of concrete cover"));

        // Problems of a kind not grouped above, such as link clashes alone, leave the list empty
        // and give only the generic sentence.
        if (causes.Count == 0)
            return "Invalid reinforcement placement.";

        var message = SummaryPrefix + string.Join(CauseSeparator, causes) + ".";

        // The spacing and cover advice is added only when the sole causes are too-close or
        // no-cover, where more clear distance is the remedy; any overlap or outside piece leaves
        // the message without it.
        return overlaps.Count == 0 && outside.Count == 0 && inAVoid.Count == 0
            ? message + $" Leave at least {PlacementEnvironment.MinimumClearanceText} of clear distance between bars and from the concrete surface."
            : message;
    }

    /// <summary>
    /// Renders one cause for a set of distinct pairs: the count form from countForm above
    /// MaxNamedPairs, otherwise each pair by its labels, joined with the cause separator.
    /// </summary>
    private static string PairSegment(
        IReadOnlyList<(Guid A, ElementKind AKind, Guid B, ElementKind BKind)> pairs,
        PlacementPieceLabels labels, string verb, Func<int, string> countForm)
    {
        if (pairs.Count > MaxNamedPairs)
            return countForm(pairs.Count);

        return string.Join(CauseSeparator, pairs.Select(pair =>
        {
            var first = labels.Of(pair.A, pair.AKind);
            // A pair whose two ids are equal refers to bars inside a single labelled piece, so it
            // is phrased as "bars in the <label>".
            if (pair.A == pair.B)
                return $"bars in the {first.Text} {verb}";
            var second = labels.Of(pair.B, pair.BKind);
            // Different labels are named both, as "A and B overlap"; two pieces sharing a label
            // text would read oddly, so they become "2 <plural> overlap at <place>".
            return first.Text != second.Text
                ? string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} and {1} {2}", first.Text, second.Text, verb)
                : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"2 {first.Plural(2)} {verb} at {first.Place}");
        }));
    }

    /// <summary>
    /// Renders one cause for distinct pieces: above MaxNamedPairs only a count and noun, otherwise
    /// the labels by name.
    /// </summary>
    private static string PieceSegment(
        IReadOnlyList<(Guid Id, ElementKind Kind)> pieces, PlacementPieceLabels labels,
        string condition)
    {
        var named = pieces.Select(p => labels.Of(p.Id, p.Kind)).ToList();
        if (pieces.Count > MaxNamedPairs)
            return $"{CountAndKind(named)} {condition}";

        // Two pieces with equal labels give "2 <plural> at <place> <condition>"; otherwise each
        // label is named, as "the A and the B <condition>", and a single piece reads "the A
        // <condition>".
        return named.Count > 1 && named.Distinct().Count() == 1
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{named.Count} {named[0].Plural(named.Count)} at {named[0].Place} {condition}")
            : "the " + string.Join(" and the ", named.Select(l => l.Text)) + " " + condition;
    }

    /// <summary>
    /// Three labels sharing one noun give "3 &lt;plural noun&gt;"; mixed nouns, or no labels at
    /// all, give "N reinforcement pieces".
    /// </summary>
    private static string CountAndKind(IReadOnlyList<PlacementPieceLabel> labels)
        => labels.Select(l => l.Noun).Distinct().Count() == 1
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{labels.Count} {labels[0].Plural(labels.Count)}")
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{labels.Count} reinforcement pieces");

    /// <summary>
    /// Keeps the first pair seen for each unordered pair of ids, with that pair's kinds and order.
    /// For example (A,B) then (B,A) keeps only (A,B), because both sort to the same key.
    /// </summary>
    private static List<(Guid A, ElementKind AKind, Guid B, ElementKind BKind)> DistinctPairs(
        IEnumerable<(Guid A, ElementKind AKind, Guid B, ElementKind BKind)> pairs)
    {
        var seen = new HashSet<(Guid, Guid)>();
        var distinct = new List<(Guid A, ElementKind AKind, Guid B, ElementKind BKind)>();
        foreach (var pair in pairs)
        {
            // Ordering the two ids by CompareTo makes the key independent of which end reported
            // the problem.
            var key = pair.A.CompareTo(pair.B) <= 0 ? (pair.A, pair.B) : (pair.B, pair.A);
            if (seen.Add(key))
                distinct.Add(pair);
        }

        return distinct;
    }

    /// <summary>
    /// Bar diameters and distances use the "0.#" format, so 16.0 prints as "16" and 12.5 as "12.5".
    /// </summary>
    public static string AddedCloserToACore(
        double diameter_mm, double clearToCore_mm, double owed_mm, double cover_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Ø{diameter_mm:0.#} bar added {clearToCore_mm:0.#} mm clear of the nearest core, where the cover check asks {owed_mm:0.#} mm: no place near the soffit keeps the specified {cover_mm:0.#} mm from every face.");

    public static string AddedCloserToAVoid(
        double diameter_mm, double clearToVoid_mm, double owed_mm, double cover_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Ø{diameter_mm:0.#} bar added {clearToVoid_mm:0.#} mm clear of the nearest void, where the cover check asks {owed_mm:0.#} mm: no place near the soffit keeps the specified {cover_mm:0.#} mm from every face.");

    public static string AddedAtTheCheckMinimum(
        double diameter_mm, double owed_mm, double cover_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Ø{diameter_mm:0.#} bar added with the {owed_mm:0.#} mm cover the cover check asks: no place near the soffit keeps the specified {cover_mm:0.#} mm.");

    public static string AddedUnderTheCheckMinimum(
        double diameter_mm, double clear_mm, double owed_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Ø{diameter_mm:0.#} bar added with {clear_mm:0.#} mm cover: no place near the soffit gives it the {owed_mm:0.#} mm the cover check asks.");

    public static string SmallerBarGetsItsCover(double diameter_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"A Ø{diameter_mm:0.#} bar gets the cover it needs there.");

    public static string AddedUnderTheCover(double diameter_mm, double cover_mm) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Ø{diameter_mm:0.#} bar added with less than the specified {cover_mm:0.#} mm cover: no place in this section keeps it. The cover check says whether that is enough.");

    /// <summary>
    /// Builds one line for pieces lying outside the section; callers pass only such problems, since
    /// their cause is not checked here.
    /// </summary>
    public static string OutsidePiecesLine(
        IReadOnlyList<GeometryProblem> pieces, PlacementPieceLabels labels)
    {
        // A single piece is named through WithFace; two or more use CountAndKind, with no name
        // limit, and an empty list reads "0 reinforcement pieces are outside the section".
        if (pieces.Count == 1)
            return labels.WithFace(pieces[0].PieceId, pieces[0].Kind) + " is outside the section";

        var named = new List<PlacementPieceLabel>();
        named.AddRange(pieces.Select(p => labels.Of(p.PieceId, p.Kind)));
        return CountAndKind(named) + " are outside the section";
    }

    public static string SlabLayerTooClose(CoordinateConvention c, double depthY_mm)
        => $"Leave at least {Floor} clear of the layer at {DepthPhrase(c, depthY_mm)}";

    public static string OutsideTooltipAtDepth(CoordinateConvention c, double depthY_mm)
        => "Outside section bounds at " + DepthPhrase(c, depthY_mm);

    public static string NoCoverTooltipAtDepth(CoordinateConvention c, double depthY_mm)
        => $"Less than {Floor} of concrete cover at " + DepthPhrase(c, depthY_mm);

    public static string LayerOutsideCount(int count)
        => count == 1
            ? "1 layer outside section bounds"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} layers outside section bounds");

    public static string LayerNoCoverCount(int count) =>
        count == 1
            ? $"1 layer with less than {Floor} of concrete cover"
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{count} layers with less than {Floor} of concrete cover");

    public static string SlabBarSpacingBelowClearance
        => "The bar spacing must exceed the bar diameter by at least " + Floor;
    public static string SlabStrandSpacingBelowClearance
        => "The strand spacing must exceed the strand diameter by at least " + Floor;

    /// <summary>
    /// A count means the spacing needs more bars than the per-metre ceiling allows; null means no
    /// count could be given, and a fixed "too small to place bars at" text is returned.
    /// </summary>
    public static string SlabBarCountAboveCeiling(int? count) => count is { } n
        ? PieceCountAboveCeiling(Bars, "this spacing", n) : "This spacing is too small to place bars at";
    public static string SlabStrandCountAboveCeiling(int? count) => count is { } n
        ? PieceCountAboveCeiling(Strands, "this spacing", n)
        : "This spacing is too small to place strands at";

    /// <summary>
    /// Per-layer version of SlabBarCountAboveCeiling; the caller's layer label is inserted after
    /// "the" in either form.
    /// </summary>
    public static string SlabLayerBarCountAboveCeiling(string layerLabel, int? count) => count is { } n
        ? PieceCountAboveCeiling(Bars, $"the {layerLabel}", n)
        : $"The {layerLabel} has a spacing {TooSmallToPlace} bars at";

    public static string SlabPrestressLayerStrandCountAboveCeiling(string layerLabel, int? count) => count is { } n
        ? PieceCountAboveCeiling(Strands, $"the {layerLabel}", n)
        : $"The {layerLabel} has a spacing {TooSmallToPlace} strands at";

    public static string StrandLayerHasNoDiameter(string layerLabel)
        => $"The {layerLabel} has no strand diameter";

    /// <summary>
    /// The per-metre ceiling is fixed in the text; only the piece noun, the subject and the needed
    /// count vary.
    /// </summary>
    private static string PieceCountAboveCeiling(string piece, string subject, int count)
        => string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"At most {100} {piece} per metre in one layer; {subject} needs {count}");

    private const string TooSmallToPlace = "too small to place";
    private const string Bars = "bars";
    private const string Strands = "strands";
}
