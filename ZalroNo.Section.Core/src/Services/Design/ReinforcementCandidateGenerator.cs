namespace ZalroNo.Section.Core.Services.Design;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;

/// <summary>
/// Pure, GUI-agnostic words for the bar layouts this assistant can express:
/// "2Ø12 on each b face", "2Ø22 + 2Ø20 on one b face", "6Ø25". A section with no faces
/// (a circular one) falls back to a plain count of its bars.
/// </summary>
public static class ReinforcementCandidateGenerator
{
    private sealed record FaceWords(string OnEach, string OnOne);

    /// <summary>
    /// The stock English names for the two beam faces. Concatenating group by group — de-duplicated,
    /// largest diameter first — reads "2Ø22 + 2Ø20 on one b face" with no per-diameter casing.
    /// </summary>
    private static readonly FaceWords BFaces = new("on each b face", "on one b face");
    private static readonly FaceWords HFaces = new("on each h face", "on one h face");

    private const string Bottom = "bottom";
    private const string Top = "top";
    private const string Side = "side";
    /// <summary>
    /// This follows "… on one b face", so a differing opposite face reads "2Ø20 on the other".
    /// </summary>
    private const string OnTheOther = "on the other";

    /// <summary>
    /// In words for an already-decoded layout — naming the bars is how a designer finds their own section.
    /// </summary>
    public static LayoutWords Describe(DecodedSection section, BarFaces faces) =>
        Render(section.Geometry is CircularGeometryState
            ? Counted(section.Bottom.Bars.Select(b => b.Diameter))
            : InWordsOf(
                faces,
                section.Geometry,
                section.Bottom.Bars.Select(b => b.Diameter),
                section.Top.Bars.Select(b => b.Diameter),
                section.Side.Bars.Select(b => (b.X, b.Diameter))),
            section.Stirrups);

    /// <summary>
    /// The three faces where they were declared; the section's own halves where they were not.
    /// </summary>
    private static IEnumerable<string> InWordsOf(
        BarFaces faces,
        GeometryState geometry,
        IEnumerable<double> bottom,
        IEnumerable<double> top,
        IEnumerable<(double X, double Diameter)> side)
        => faces.Match(
            () => new[] { (Bottom, bottom), (Top, top), (Side, side.Select(b => b.Diameter)) }
                .SelectMany(face => Counted(face.Item2).Select(count => $"{count} {face.Item1}")),
            () => OnThe(
                BFaces,
                one: Joined(bottom),
                other: Joined(top)).Concat(OnThe(
                    HFaces,
                    one: Joined(side.Where(b => b.X < geometry.OverallWidth / 2).Select(b => b.Diameter)),
                    other: Joined(side.Where(b => b.X >= geometry.OverallWidth / 2).Select(b => b.Diameter)))));

    /// <summary>Where both faces of a pair carry the same bars, they are named once, "on each".</summary>
    private static IEnumerable<string> OnThe(FaceWords faces, string one, string other) => (one, other) switch
    {
        ("", "") => [],
        ("", _) => [$"{other} {faces.OnOne}"],
        (_, "") => [$"{one} {faces.OnOne}"],
        _ when one == other => [$"{one} {faces.OnEach}"],
        _ => [$"{one} {faces.OnOne}", $"{other} {OnTheOther}"],
    };

    /// <summary>
    /// An empty face yields "", which OnThe reads as a face with no bars.
    /// </summary>
    private static string Joined(IEnumerable<double> diameters) => string.Join(" + ", Counted(diameters));

    /// <summary>
    /// Equal diameters are grouped and the largest comes first, so [20, 22, 22, 20] gives "2Ø22",
    /// "2Ø20". Diameters that differ only in a fraction stay separate groups but may print alike.
    /// </summary>
    private static IEnumerable<string> Counted(IEnumerable<double> diameters) => diameters
        .GroupBy(d => d)
        .OrderByDescending(g => g.Key)
        .Select(g => $"{g.Count()}Ø{g.Key:0}");

    /// <summary>
    /// Bars classified to the face nearest them, at the cover this candidate's own rule gives them,
    /// so a column with 50 mm cover isn't read as though its cover were 40.
    /// </summary>
    public static LayoutWords Describe(
        GeometryState geometry,
        ReinforcementState reinforcement,
        StirrupState stirrups,
        BarCoverRule cover,
        BarFaces faces)
    {
        // The bars are counted as one group, whatever their positions.
        if (geometry is CircularGeometryState)
        {
            // A ring wraps the section, so the bars have no face to claim.
            return Render(Counted(reinforcement.Bars.Select(b => b.Diameter)), stirrups);
        }

        // The cover to the bars: the rule's cover for the links where there are any, the required nominal cover where there are none.
        var barCoverMm = stirrups.IsEnabled ? cover.ForStirrup(stirrups.Diameter) : CoverAdequacyService.GetRequiredNominalCover_mm(cover.ExposureClassParameters, cover.NationalAnnex,
            reinforcement.Bars.Count > 0 ? reinforcement.Bars.Max(b => b.Diameter) : null);

        string nearestSide(ReinforcementBarState bar)
        {
            // A bar belongs to a face when its near edge lies within cover + diameter + minimum
            // centre spacing of it. Y is measured up from the bottom.
            var coverBandMm = barCoverMm + bar.Diameter + ReinforcementLayoutGenerator.MinCentreSpacing(bar.Diameter);
            // Bottom is tested first, so in a shallow section a bar inside both bands is called
            // bottom.
            if (bar.Y - (bar.Diameter / 2) <= coverBandMm)
            {
                return Bottom;
            }

            if (geometry.OverallHeight - bar.Y - (bar.Diameter / 2) <= coverBandMm)
            {
                return Top;
            }

            return Side;
        }

        // nearestSide is pure, so classifying again on each call always gives the same split.
        IEnumerable<double> InFace(string face) => reinforcement.Bars.Where(b => nearestSide(b) == face).Select(b => b.Diameter);

        // Side bars are split at half the overall width. A bar exactly on the centreline goes with
        // the second h face.
        return Render(InWordsOf(
                faces,
                geometry,
                InFace(Bottom),
                InFace(Top),
                reinforcement.Bars.Where(b => nearestSide(b) == Side).Select(b => (b.X, b.Diameter))),
            stirrups);
    }

    private static LayoutWords Render(IEnumerable<string> counts, StirrupState stirrups)
    {
        // The groups are materialised once so that counting and joining enumerate them only once.
        var bars = counts.ToList();
        // No bars at all still gives words rather than an empty string.
        var barsWords = bars.Count == 0 ? "no longitudinal bars" : string.Join(LayoutWords.Separator, bars);
        // The link diameter and spacing are printed as whole millimetres, for example "Ø8 c/c
        // 200".
        var stirrupsWords = stirrups.IsEnabled ? $"Ø{stirrups.Diameter:0} c/c {stirrups.Spacing:0}" : null;
        return new(barsWords, stirrupsWords);
    }
}

/// <summary>A layout in words — the longitudinal bars and, where there are any, the links.</summary>
public sealed record LayoutWords(string Bars, string? Stirrups)
{
    /// <summary>The seam the bar groups and the links are joined with.</summary>
    public const string Separator = ", ";

    /// <summary>The bars and, where there are any, the links on one line.</summary>
    public string OneLine => Stirrups is null ? Bars : Bars + Separator + Stirrups;
}
