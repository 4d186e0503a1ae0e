using System.Collections.Immutable;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>Whether a cut opens a core the source did not have.</summary>
/// <param name="OnTheLeft">The cut opened a core on the source's left end.</param>
/// <param name="OnTheRight">The cut opened a core on the source's right end.</param>
internal readonly record struct SawnThroughACore(bool OnTheLeft, bool OnTheRight)
{
    /// <summary>Nothing was opened; the apertures already existed.</summary>
    public static SawnThroughACore Neither => new(false, false);

    /// <summary>Either end was opened.</summary>
    public bool Either => OnTheLeft || OnTheRight;

    /// <summary>Compare the child against the <b>source</b>, not against itself:
    /// a child's core runs to its own edge, which is inside the source's core whenever
    /// the child does not reach the end, and an end child opens nothing beyond what the
    /// source already had.</summary>
    /// <param name="source">The source's captured ends; the result starts from these.</param>
    /// <param name="sourceCores_mm">The source's cores.</param>
    /// <param name="sourceMinX_mm">The source's left edge.</param>
    /// <param name="sourceMaxX_mm">The source's right edge.</param>
    /// <param name="from_mm">The child's left edge.</param>
    /// <param name="to_mm">The child's right edge.</param>
    /// <returns>The cut's captured ends.</returns>
    public static SawnThroughACore Of(
        SawnThroughACore source,
        ImmutableArray<ImmutableArray<double>> sourceCores_mm,
        double sourceMinX_mm,
        double sourceMaxX_mm,
        double from_mm,
        double to_mm) => new(
        from_mm > sourceMinX_mm ? FittingSlab.OpensACore(sourceCores_mm, from_mm, sourceMaxX_mm) : source.OnTheLeft,
        to_mm < sourceMaxX_mm ? FittingSlab.OpensACore(sourceCores_mm, sourceMinX_mm, to_mm) : source.OnTheRight);
}
