using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
///     One editable dimension of a nominal shape — the named entry in the proposal
///     editing surface's editable set.  The editable set is <b>centralized</b> and shape-ordered:
///     <see cref="EditableFor"/> returns the dimensions a given <see cref="SectionShape"/> exposes.
///     <see cref="Get"/> reads the dimension off a typed <see cref="GeometryState"/>; <see cref="Set"/>
///     applies a new value through the typed per-variant <c>with</c> surface and keeps the profile's
///     derived fields consistent (e.g. a T-section's web depth absorbs a total-height change).
///     The whole set is <see cref="All"/>.
/// </summary>
public sealed class Dimension
{
    /// <summary>Hard ceiling on every dimension, in mm.</summary>
    public const double Ceiling_mm = 100_000d;

    /// <summary>Least web depth a derived web keeps, in mm.</summary>
    public const double LeastWebDepth_mm = 50d;

    /// <summary>
    /// Stable identifier of the dimension.
    /// </summary>
    public required string Tag { get; init; }

    /// <summary>Human label for the slider/entry.</summary>
    public required string DisplayName { get; init; }

    /// <summary>
    /// Current value off a state for this shape — null when the dimension isn't present on the
    /// variant.
    /// </summary>
    public required Func<GeometryState, double?> Get { get; init; }

    /// <summary>Apply <paramref name="value"/> to a state through the typed per-variant <c>with</c> surface.</summary>
    public required Func<GeometryState, double, GeometryState> Set { get; init; }

    /// <summary>
    /// The editable dimensions for <paramref name="shape"/>, in a stable presentation order — the
    /// one editable-set subset per nominal shape.
    /// </summary>
    public static IReadOnlyList<Dimension> EditableFor(SectionShape shape) => shape switch
    {
        SectionShape.Rectangular => new[] { Width, Height },
        SectionShape.SlabStrip => new[] { Height },
        SectionShape.Circular => new[] { Diameter },
        SectionShape.TSection or SectionShape.InvertedT => new[] { FlangeWidth, FlangeDepth, WebWidth, TotalHeight },
        SectionShape.IGirder => Array.Empty<Dimension>(),
        SectionShape.HollowCore => Array.Empty<Dimension>(),
        SectionShape.CustomOutline => Array.Empty<Dimension>()
    };

    // ── Rectangular ──────────────────────────────────────────────────────────

    public static readonly Dimension Width = new()
    {
        Tag = "Width",
        DisplayName = "Width",
        Get = g => g.Match<double?>(
            r => r.Width,
            _ => null,
            _ => null,
            _ => null,
            s => s.Width,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r with { Width = v },
            c => c,
            t => t,
            i => i,
            s => s with { Width = v },
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// Height reads and writes only the first and fifth Match arms, the same two that Width
    /// handles. EditableFor offers it alone for SlabStrip and alongside Width for Rectangular. On
    /// every other variant Get yields null and Set returns the state unchanged, so applying it to
    /// another shape does nothing rather than failing.
    /// </summary>
    public static readonly Dimension Height = new()
    {
        Tag = "Height",
        DisplayName = "Height",
        Get = g => g.Match<double?>(
            r => r.Height,
            _ => null,
            _ => null,
            _ => null,
            s => s.Height,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r with { Height = v },
            c => c,
            t => t,
            i => i,
            s => s with { Height = v },
            x => x,
            x => x,
            x => x)
    };

    // ── Circular ─────────────────────────────────────────────────────────────

    public static readonly Dimension Diameter = new()
    {
        Tag = "Diameter",
        DisplayName = "Diameter",
        Get = g => g.Match<double?>(
            _ => null,
            c => c.Diameter,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c with { Diameter = v },
            t => t,
            i => i,
            s => s,
            x => x,
            x => x,
            x => x)
    };

    // ── T / inverted-T ───────────────────────────────────────────────────────

    public static readonly Dimension FlangeWidth = new()
    {
        Tag = "FlangeWidth",
        DisplayName = "Flange width",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            t => t.FlangeWidth,
            i => i.FlangeWidth,
            _ => null,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c,
            t => t.WithFlangeWidth(v),
            i => i.WithFlangeWidth(v),
            s => s,
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// This writes FlangeThickness alone and leaves WebDepth as it was, so the total read by
    /// TotalHeight shifts by the same amount. A flange of 150 and a web of 450 give 600; setting
    /// the flange depth to 200 makes it 650. Setting the total height first and the flange depth
    /// afterwards therefore does not keep that total.
    /// </summary>
    public static readonly Dimension FlangeDepth = new()
    {
        Tag = "FlangeDepth",
        DisplayName = "Flange depth",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            t => t.FlangeThickness,
            i => i.FlangeThickness,
            _ => null,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c,
            t => t with { FlangeThickness = v },
            i => i with { FlangeThickness = v },
            s => s,
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// Like FlangeWidth, the value goes through the variant's own WithWebWidth method rather than a
    /// plain with-expression, so whatever that method does to other fields applies here too.
    /// Variants without a web pass through unchanged.
    /// </summary>
    public static readonly Dimension WebWidth = new()
    {
        Tag = "WebWidth",
        DisplayName = "Web width",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            t => t.WebWidth,
            i => i.WebWidth,
            _ => null,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c,
            t => t.WithWebWidth(v),
            i => i.WithWebWidth(v),
            s => s,
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// This is in All but is never offered by EditableFor. On T shapes the web depth changes
    /// through TotalHeight, which writes WebDepth = max(LeastWebDepth_mm, total − FlangeThickness).
    /// With a flange of 150, a total of 600 gives a web of 450. A total of 180 gives a web of 50,
    /// so the total then reads 200 rather than 180. This setter writes the value directly, with no
    /// such floor.
    /// </summary>
    public static readonly Dimension WebDepth = new()
    {
        Tag = "WebDepth",
        DisplayName = "Web depth",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            t => t.WebDepth,
            i => i.WebDepth,
            _ => null,
            _ => null,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c,
            t => t with { WebDepth = v },
            i => i with { WebDepth = v },
            s => s,
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// Total height of a composite section: flange thickness + web depth. Setting it
    /// adjusts the web depth (clamped to at least <see cref="LeastWebDepth_mm"/>) so the
    /// <c>TotalHeight = FlangeThickness + WebDepth</c> invariant is preserved.
    /// For a girder it reads the overall height.
    /// </summary>
    public static readonly Dimension TotalHeight = new()
    {
        Tag = "TotalHeight",
        DisplayName = "Total height",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            t => t.FlangeThickness + t.WebDepth,
            i => i.FlangeThickness + i.WebDepth,
            _ => null,
            x => x.OverallHeight,
            _ => null,
            _ => null),
        Set = (g, v) => g.Match<GeometryState>(
            r => r,
            c => c,
            t => t with { WebDepth = System.Math.Max(LeastWebDepth_mm, v - t.FlangeThickness) },
            i => i with { WebDepth = System.Math.Max(LeastWebDepth_mm, v - i.FlangeThickness) },
            s => s,
            x => x,
            x => x,
            x => x)
    };

    /// <summary>
    /// Girder top-flange width, read from the girder's overall width.
    /// Enumerated but not settable.
    /// </summary>
    public static readonly Dimension TopFlangeWidth = new()
    {
        Tag = "TopFlangeWidth",
        DisplayName = "Top flange width",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            x => x.OverallWidth,
            _ => null,
            _ => null),
        Set = (g, _) => g
    };

    // ── Hollow-core ──────────────────────────────────────────────────────────

    /// <summary>Uniform round-core diameter. Enumerated but not settable.</summary>
    public static readonly Dimension CoreDiameter = new()
    {
        Tag = "CoreDiameter",
        DisplayName = "Core diameter",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            h => ZalroNo.Section.Core.Visualization.HollowCoreCoreDimensions.For(h).Diameter?.Diameter_mm,
            _ => null),
        Set = (g, _) => g
    };

    /// <summary>Uniform core pitch. Enumerated but not settable.</summary>
    public static readonly Dimension CorePitch = new()
    {
        Tag = "CorePitch",
        DisplayName = "Core spacing",
        Get = g => g.Match<double?>(
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            h => ZalroNo.Section.Core.Visualization.HollowCoreCoreDimensions.For(h).Pitch?.Pitch_mm,
            _ => null),
        Set = (g, _) => g
    };

    /// <summary>
    /// The full editable-dimension set — immutable; the editors only ever surface the
    /// dimensions of the current proposal's shape.  <c>TotalHeight</c> is on the set as one named
    /// dimension though it derives from <c>FlangeThickness + WebDepth</c>.
    /// Rectangular: Width, Height.  Slab strip: Height.  Circular: Diameter.  T/inverted-T:
    /// FlangeWidth, FlangeDepth, WebWidth, TotalHeight.  Girder / hollow-core / custom-outline: none.
    /// </summary>
    public static readonly IReadOnlyList<Dimension> All = new[]
    {
        Width,
        Height,
        Diameter,
        FlangeWidth,
        FlangeDepth,
        WebWidth,
        WebDepth,
        TotalHeight,
        TopFlangeWidth,
        CoreDiameter,
        CorePitch
    };
}
