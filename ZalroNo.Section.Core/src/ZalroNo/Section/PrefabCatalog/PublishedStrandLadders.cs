using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The accepted strand ladder of each published hollow-core cross cut, read
/// from its embedded <c>StrandLadders/{drawing}.json</c>.
/// </summary>
/// <remarks>
/// <c>{drawing}</c> is the resource's own stem, not a profile id, so one
/// resource can back several designations.
/// </remarks>
public static class PublishedStrandLadders
{
    /// <summary>
    /// Drawings takes the text between this prefix and the trailing ".json" as the drawing stem,
    /// and Load rebuilds the name from the same two parts, so both must change together.
    /// </summary>
    private const string ResourcePrefix = "ZalroNo.Section.Core.PrefabCatalog.StrandLadders.";

    /// <summary>Drawings with a transcribed ladder, in ordinal order.</summary>
    public static ImmutableArray<string> Drawings { get; } = [.. typeof(PublishedStrandLadders).Assembly
        .GetManifestResourceNames()
        .Where(n => n.StartsWith(ResourcePrefix, StringComparison.Ordinal))
        .Select(n => n[ResourcePrefix.Length..^".json".Length])
        .OrderBy(_ => _, StringComparer.Ordinal)];

    /// <summary>
    /// The ladder, or <c>null</c> where no ladder is transcribed for the drawing.
    /// </summary>
    /// <remarks>
    /// Every pattern's positions are shifted so that the pattern is centred
    /// on half the traced overall width of the drawing; the shift applied is
    /// kept in <see cref="StrandPattern.CentringShift_mm"/>.
    /// </remarks>
    public static ProfileStrandLadder? For(string drawing)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(drawing);
        // GetOrAdd caches a null result too, so a drawing without a ladder is looked up only once.
        // Under contention Load may run more than once for a drawing, but only one result is kept.
        return Loaded.GetOrAdd(drawing, Load);
    }

    /// <summary>
    /// Keys are compared ordinally, so drawing names are case-sensitive here, as manifest resource
    /// names are.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ProfileStrandLadder?> Loaded =
        new(StringComparer.Ordinal);

    private static ProfileStrandLadder? Load(string drawing)
    {
        // Resources are flat, one per drawing.
        var name = ResourcePrefix + drawing + ".json";
        using Stream? stream = typeof(PublishedStrandLadders).Assembly.GetManifestResourceStream(name);
        if (stream is null) return null; // no transcribed ladder for this drawing

        using var reader = new StreamReader(stream);

        // The published co-ordinates are not on the unit's centreline, so
        // each pattern is centred on half the traced overall width.
        return OnTheModuleCentreline(
            ProfileStrandLadder.FromJson(reader.ReadToEnd()),
            TracedProfileBoundaries.For(drawing).OverallWidth_mm / 2.0);
    }

    /// <summary>
    /// Every pattern of every alternative, centred on the given centreline.
    /// </summary>
    private static ProfileStrandLadder OnTheModuleCentreline(
        ProfileStrandLadder ladder,
        double centreline_mm) =>
        ladder with
        {
            Alternatives =
            [
                .. ladder.Alternatives.Select(alternative => alternative with
                {
                    Patterns =
                    [
                        .. alternative.Patterns.Select(p => OnTheModuleCentreline(p, centreline_mm)),
                    ],
                }),
            ],
        };

    private static StrandPattern OnTheModuleCentreline(StrandPattern pattern, double centreline_mm)
    {
        var positions = pattern.Positions.Select(p => p.X_mm).ToList();
        // The shift moves the mean X of the positions onto the centreline. For X values of 100,
        // 300 and 500 the mean is 300, so a centreline of 597 gives a shift of 297.
        var shift = centreline_mm - positions.Sum() / positions.Count;
        // A zero shift hands back the loaded pattern unchanged, including its loaded
        // CentringShift_mm. Otherwise only even-indexed entries move, the X of each X, Y pair, and
        // the Y values stay as loaded.
        return shift is 0 ? pattern : pattern with
        {
            Positions_mm = [.. pattern.Positions_mm.Select((v, i) => i % 2 is 0 ? v + shift : v)],
            CentringShift_mm = shift,
        };
    }
}
