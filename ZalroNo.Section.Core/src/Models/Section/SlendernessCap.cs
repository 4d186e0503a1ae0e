using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Section;

/// <summary>
/// The slenderness ceiling a candidate section is held to.
///
/// <see cref="For"/> fixes it: a section already within <see cref="CodeLimit"/> is held to that
/// limit; a more slender one is held to its own ratio.
/// </summary>
public sealed record SlendernessCap
{
    /// <summary>The fixed slenderness limit.</summary>
    public const double CodeLimit = 2.5;

    /// <summary>
    /// Private so every cap comes from For, which never sets Ratio below CodeLimit;
    /// IsTheEngineersOwnSection relies on that. Examples: a section at 2.0 is capped at 2.5, one at
    /// 3.0 is capped at 3.0, and one at exactly 2.5 reports false. With Ratio 2.5, Admits passes up
    /// to about 2.5000000025.
    /// </summary>
    private SlendernessCap( double ratio ) =>
        Ratio = ratio;

    /// <summary>The ratio no candidate exceeds: the larger of <see cref="CodeLimit"/> and the section's own.</summary>
    public double Ratio { get; }

    /// <summary>Whether the section was already more slender than <see cref="CodeLimit"/>, so its own
    /// ratio is the cap.</summary>
    public bool IsTheEngineersOwnSection => Ratio > CodeLimit;

    /// <summary>The cap <paramref name="current"/> implies.</summary>
    public static SlendernessCap For( GeometryState current ) =>
        new( Math.Max( CodeLimit, SlendernessOf( current ) ) );

    /// <summary>Whether <paramref name="candidate"/> sits inside the ceiling. The 1e-9 relative tolerance keeps
    /// the boundary itself from failing on floating-point noise.</summary>
    public bool Admits( GeometryState candidate ) =>
        SlendernessOf( candidate ) <= Ratio * (1 + 1e-9);

    /// <summary>Whether <paramref name="candidate"/> is admitted and sits right at the cap.</summary>
    public bool Binds( GeometryState candidate ) => Admits( candidate ) && SlendernessOf( candidate ) >= Ratio * (1 - 1e-9);

    /// <summary>height / width: the web for T-shaped kinds, the overall envelope for the rest.</summary>
    public static double SlendernessOf( GeometryState geometry ) => geometry.Match(
        _ => geometry.OverallHeight / geometry.OverallWidth,
        _ => geometry.OverallHeight / geometry.OverallWidth,
        t => t.WebDepth / t.WebWidth,
        t => t.WebDepth / t.WebWidth,
        _ => geometry.OverallHeight / geometry.OverallWidth,
        _ => geometry.OverallHeight / geometry.OverallWidth,
        _ => geometry.OverallHeight / geometry.OverallWidth,
        _ => geometry.OverallHeight / geometry.OverallWidth );
}
