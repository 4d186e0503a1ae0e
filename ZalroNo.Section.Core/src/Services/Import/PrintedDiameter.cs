using System.Globalization;
using System.Text.RegularExpressions;
using ZalroNo.Section.Cad;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// The size printed beside the ring of bars around a mark.
///
/// Only the size, in millimetres, is read from a caption such as "Ø25". Only a
/// size printed near a ring is read, so a notation elsewhere in the drawing
/// never vouches for a ring it does not name.
/// </summary>
public sealed partial record PrintedDiameter(double Diameter_mm, string Caption)
{
    /// <summary>
    /// How far a printed size may sit from a ring's centre and still be that
    /// ring's.
    /// </summary>
    public const double Reach_mm = 100;

    /// <summary>The line break between a caption's lines.</summary>
    private const char LineBreak = '\n';

    /// <summary>
    /// The diameter printed beside <paramref name="rings"/>, when every size
    /// printed beside them agrees. Null when there is none, or when several
    /// different sizes are beside them.
    /// </summary>
    /// <param name="rings">Every circle resolved to a ring.</param>
    /// <param name="text">Every caption, everywhere.</param>
    public static PrintedDiameter? Beside(
        IEnumerable<CadBar> rings,
        IEnumerable<CadAnnotation> text)
    {
        ArgumentNullException.ThrowIfNull(rings);
        ArgumentNullException.ThrowIfNull(text);

        var centres = rings.Select(r => r.Centre).ToList();

        // A caption counts when it lies within Reach_mm of any one ring's centre. Each of its
        // lines is searched alone and becomes the Caption of the sizes it holds. Sizes of zero or
        // over 32 mm are dropped before agreement is judged.
        var sizes = text
            .Where(a => centres.Any(c => Distance(c, a.Position) <= Reach_mm))
            .SelectMany(a => a.Text.Split(LineBreak))
            .SelectMany(line =>
                Sizes().Matches(line).Select(m => Read(m, line)))
            .Where(p => p.Diameter_mm is > 0 and <= 32)
            .ToList();

        // Agreement is on exact values: "Ø25" and "Ø25.0" agree, but 25 and 25.1 do not. With no
        // size in reach the count is zero and the result is null.
        return sizes.DistinctBy(p => p.Diameter_mm).Count() == 1
            ? sizes[0]
            : null;
    }

    private static PrintedDiameter Read(Match match, string caption)
    {
        // A decimal comma reads as a point, and the invariant culture keeps the
        // machine's culture from changing the value.
        return new PrintedDiameter(
            double.Parse(match.Groups["mm"].Value.Replace(',', '.'), CultureInfo.InvariantCulture),
            caption);
    }

    /// <summary>
    /// A caption 60 mm across and 80 mm up from a centre is exactly 100 mm off, still within reach.
    /// </summary>
    private static double Distance(Point a, Point b) =>
        Math.Sqrt(
            Math.Pow((a.X - b.X).Millimeters, 2) +
            Math.Pow((a.Y - b.Y).Millimeters, 2));

    /// <summary>"Ø25", "Ø 25", "Ø = 25", "Ø25.0", "Ø12,5".</summary>
    [GeneratedRegex(@"Ø\s*=?\s*(?<mm>\d+(?:[.,]\d+)?)", RegexOptions.CultureInvariant)]
    private static partial Regex Sizes();
}
