using System.Globalization;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>A declaration paired with the mark it was read from.</summary>
public sealed record DeclaredMark(Cad.CadPlacedSymbol Mark, RingDeclaration Declaration);

/// <summary>All user-visible text of the ring-declaration screen and dialogs, held apart from every widget that draws it.</summary>
public static class RingDeclarationCopy
{
    /// <summary>
    /// These are the four answers a ring or mark can be given; Ignore is also the answer centre
    /// marks start with.
    /// </summary>
    public const string IgnoredName = "Ignore";
    public const string BarsName = "Reinforcement bars";
    public const string StrandsName = "Prestressing strands";
    public const string VoidName = "A void";
    /// <summary>
    /// This tells why a traced circle reads under its bar size, and that a snap is only offered and
    /// never applied unasked.
    /// </summary>
    public const string MeasuredNote =
        "A traced circle is a run of straight edges, so it measures a little under the bar it draws. "
        + "Snapping is offered within 5 %; the measured value is always kept until you take it.";
    public const string KeepAsMeasured = "Keep as measured";
    public const string ExpandRings = "Answer ring by ring";
    public const string CollapseRings = "Hide the rings";
    /// <summary>
    /// This says why strand size and area are asked for rather than worked out from the drawn
    /// circle.
    /// </summary>
    public const string StrandsStatePositionsOnly =
        "The drawn circles state positions only. A strand mark is drawn at whatever size the producer "
        + "chose, and a seven-wire strand's area is not πd²/4, so the size, area, stress and grade below are yours to state.";
    /// <summary>
    /// A printed force is left unread because it cannot be told as per strand or per run.
    /// </summary>
    public const string StrandForceIsNeverRead =
        "A force printed on the drawing is not read: \"(95 kN)\" does not say whether that is one strand or all of them.";
    public const string MarkBarSizeNote = "A mark draws no circle to measure, so the bar's size is yours to state; nothing is snapped to.";
    /// <summary>
    /// This rejects a declaration on a ring that cannot be placed, either because it was not
    /// offered or because two rings share one position and size.
    /// </summary>
    public const string RingNotOffered = "A ring the reader did not offer cannot be declared into the section.";
    public const string RingsShareOneCircle =
        "Two offered rings are drawn in the same place at the same size, so which one a declaration means "
        + "cannot be told. Delete the duplicate circle and import again.";
    public const string MarkNotOffered = "A mark the reader did not offer cannot be declared into the section.";
    /// <summary>
    /// A block mark encloses no area and measures nothing, so it cannot be a void, and a bar on one
    /// needs a stated diameter.
    /// </summary>
    public const string MarkHasNoRing = "A block mark draws no ring, so it encloses no area and cannot be a void.";
    public const string MarkBarHasNoStatedSize = "A block mark measures nothing, so a bar declared on one must state its diameter.";

    /// <summary>"Ø25 at 120, 60 mm" - one ring's size and position.</summary>
    public static string RingAt(double diameter_mm, double x_mm, double y_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"{Diameter(diameter_mm)} at {x_mm:0.#}, {y_mm:0.#} mm");

    /// <summary>"Mixed - 1 × Ø28, 1 × Ø25".</summary>
    public static string Mixed(IEnumerable<(string Bars, int Rings)> arms) =>
        "Mixed - " + string.Join(", ", arms.Select(a => string.Create(CultureInfo.InvariantCulture, $"{a.Rings} × {a.Bars}")));

    /// <summary>
    /// The number takes up to two decimals, drops trailing zeros and uses a point in every culture:
    /// 25 prints "Ø25" and 12.906 prints "Ø12.91".
    /// </summary>
    public static string Diameter(double diameter_mm) => string.Create(CultureInfo.InvariantCulture, $"Ø{diameter_mm:0.##}");

    /// <summary>
    /// Diameter already fixes the culture, so the plain interpolation here cannot change how the
    /// number reads.
    /// </summary>
    public static string SnapTo(double diameter_mm) => $"Snap to {Diameter(diameter_mm)}";

    public static string Size(int rings, double measured_mm, double settled_mm)
    {
        // Only one ring takes the singular, so zero reads "0 rings".
        var count = string.Create(CultureInfo.InvariantCulture, $"{rings} ring{(rings == 1 ? "" : "s")}, measured {Diameter(measured_mm)}");
        // The comparison is exact, so any change adds the landing, even one too small to print:
        // 24.998 settled at 25 reads "measured Ø25 - landing as Ø25".
        return settled_mm != measured_mm ? $"{count} - landing as {Diameter(settled_mm)}" : count;
    }

    /// <summary>"Read from "3Ø12" …" - the caption printed beside a run is the nominal size asked for, taken without a question.</summary>
    public static string NominalDiameterReadFrom(string caption) =>
        $"Read from \"{caption}\" printed beside these rings.";

    /// <summary>Stated when nothing is printed and a published strand is the nearest - a suggestion to confirm, not a reading.</summary>
    public static string NominalDiameterNearestTo(double measured_mm) =>
        $"The published strand nearest the {Diameter(measured_mm)} circles drawn. A drawn circle states no size, so confirm it.";

    /// <summary>Stated when no published strand matches the circles drawn - a suggestion read off the drawing, not a catalogue. The area is delegated to <see cref="Area"/> so that is the only place one is worded.</summary>
    public static string NoPublishedStrand(double? measured_mm, double diameter_mm, double a_p_mm2)
    {
        // A null measurement means a block mark, which has no size to quote.
        var drawn = measured_mm is { } value ? $"No published strand matches the {Diameter(value)} circles drawn" : "A mark draws no size";
        // Size and area go through Strand, so this wording matches StrandSizeTaken.
        return $"{drawn}, so these start at a new tendon's {Strand(diameter_mm, a_p_mm2)}. Confirm both.";
    }

    /// <summary>Stated when the nominal size quoted beside a run has no published area and a new tendon's area is the one proposed. The area is delegated to <see cref="Area"/> so that is the only place one is worded.</summary>
    public static string AreaNotPublished(string caption, double diameter_mm, double a_p_mm2) =>
        $"Read from \"{caption}\" printed beside these rings. No published strand is quoted at {Diameter(diameter_mm)}, so the area starts at a new tendon's {Area(a_p_mm2)}. Confirm it.";

    /// <summary>"Title: 2 strands drawn at Ø29, imported as Ø12.9 and 100 mm²" - the nominal pair a run takes.</summary>
    public static string StrandSizeTaken(string title, int strands, double? measured_mm, double diameter_mm, double a_p_mm2) =>
        string.Format(
            CultureInfo.InvariantCulture, "{0}: {1} {2}{3}{4}, imported as {5}",
            title, strands, measured_mm is null ? "mark" : "strand", strands == 1 ? "" : "s",
            measured_mm is { } value ? $" drawn at {Diameter(value)}" : "",
            Strand(diameter_mm, a_p_mm2));

    /// <summary>"on layer …" - names the layer the shapes were drawn on.</summary>
    public static string OnLayer(string layer) => $"on layer {layer}";

    /// <summary>"Ø12.9 and 100 mm²" - the nominal pair a run is read from.</summary>
    private static string Strand(double diameter_mm, double a_p_mm2) =>
        $"{Diameter(diameter_mm)} and {Area(a_p_mm2)}";

    /// <summary>"100 mm²" - the one place an area is worded, so the texts that quote one cannot drift apart.</summary>
    private static string Area(double a_p_mm2) => string.Create(CultureInfo.InvariantCulture, $"{a_p_mm2:0.#} mm²");

    public static string StrandsNeedTheirNumbers(string title) =>
        $"State the nominal Ø, A_p and σ_p0 for the strands on {title}.";

    /// <summary>
    /// Only a count of one takes the singular, so zero reads "0 marks".
    /// </summary>
    public static string MarksSummary(int count) => $"{count} mark{(count == 1 ? "" : "s")}";

    /// <summary>"2 marks, each at a circle's centre".</summary>
    public static string CentreMarksSummary(int count) =>
        count == 1 ? "1 mark, at a circle's centre" : $"{count} marks, each at a circle's centre";

    /// <summary>Why marks standing at the centre of an offered circle start as Ignore.</summary>
    public static string CentreMarksStartIgnored(int count) => count == 1
        ? "This mark stands at the centre of a circle this section already offers, so it starts as Ignore: the circle is the strand or the void. Declare it otherwise if it stands for steel of its own."
        : "Each of these marks stands at the centre of a circle this section already offers, so it starts as Ignore: the circle is the strand or the void. Declare the marks otherwise if they stand for steel of their own.";

    /// <summary>Paired with <see cref="CentreMarksSummary"/> - these marks stand at no circle's centre, so they are said apart from those others.</summary>
    public static string StrayCentreMarksSummary(int count) =>
        count == 1 ? "1 mark, at no circle's centre" : $"{count} marks, at no circle's centre";

    /// <summary>Why marks drawn like centre marks, but at no circle's centre, start as Ignore.</summary>
    public static string StrayCentreMarksStartIgnored(int count) => count == 1
        ? "This mark is drawn like the centre marks on circles elsewhere in this section, so it starts as Ignore too, though it stands at no circle's centre. Declare it otherwise if it stands for steel of its own."
        : "These marks are drawn like the centre marks on circles elsewhere in this section, so they start as Ignore too, though they stand at no circle's centre. Declare them otherwise if they stand for steel of their own.";

    /// <summary>"Mark2", "Mark2 (and 1 block drawn alike)" or "Mark2 (and 2 blocks drawn alike)" - the first block named, the others counted.</summary>
    public static string Blocks(IReadOnlyList<string> names) => names.Count switch
    {
        1 => names[0],
        2 => $"{names[0]} (and 1 block drawn alike)",
        _ => $"{names[0]} (and {names.Count - 1} blocks drawn alike)",
    };

    /// <summary>"Block … draws no closed ring; whatever is declared here lands at its insertion point."</summary>
    public static string MarksDrawNoRing(string block) =>
        $"Block {block} draws no closed ring; whatever is declared here lands at its insertion point.";

    public static string MarkBarsNeedTheirSize(string title) =>
        $"State the bar Ø for the marks on {title}.";

    /// <summary>
    /// The layer and block names are inserted as given, with no quoting.
    /// </summary>
    public static string WhatTheRingsAre(string layer) => $"What the rings on layer {layer} are";

    public static string WhatTheMarksAre(string block, string layer) =>
        $"What the marks of {block} on layer {layer} are";
}
