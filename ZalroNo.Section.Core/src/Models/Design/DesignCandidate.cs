using System;
using System.Globalization;
using System.Linq;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// One design candidate — a <see cref="GeometryState"/>, a <see cref="ReinforcementState"/>, and a
/// <see cref="StirrupState"/> — together with its layout description and bar faces.
/// </summary>
public sealed record DesignCandidate
{
    /// <summary>The section's geometry.</summary>
    public required GeometryState Geometry { get; init; }

    /// <summary>The reinforcement layout this candidate models.</summary>
    public required ReinforcementState Reinforcement { get; init; }

    /// <summary>The stirrup arrangement.</summary>
    public required StirrupState Stirrups { get; init; }

    /// <summary>The design, in the engineer's terms.</summary>
    public required LayoutWords Layout { get; init; }

    /// <summary><see cref="Layout"/>'s <c>OneLine</c> — computed, not stored.</summary>
    public string LayoutDescription => Layout.OneLine;

    /// <summary>Which member sits on each face of the section.</summary>
    public required BarFaces Faces { get; init; }

    /// <summary>This candidate's <see cref="KeyFor"/>.</summary>
    public string LayoutKey => KeyFor(Geometry, Reinforcement, Stirrups);

    /// <summary>A stable, culture-free key for a design: the geometry and bars
    /// (<see cref="KeyOverTheSameBars"/>) followed by the stirrups' diameter, links and spacing, or
    /// <c>S-</c> when the stirrups are disabled.</summary>
    public static string KeyFor(
        GeometryState geometry,
        ReinforcementState reinforcement,
        StirrupState stirrups) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{KeyOverTheSameBars(geometry, reinforcement)};{(stirrups.IsEnabled
                ? FormattableString.Invariant($"S{stirrups.Diameter:F1}/{LinkKey(stirrups)}/{stirrups.Spacing:F1}")
                : "S-")}");

    /// <summary>
    /// Closed links are keyed by their leg count alone, and smeared links by a "t" followed by
    /// their transverse spacing to one decimal. The prefix stops a smeared entry from reading as a
    /// leg count. For example, a 10 mm closed two-leg stirrup at 200 gives "S10.0/2/200.0", and a
    /// smeared one at transverse spacing 150 gives "S10.0/t150.0/200.0".
    /// </summary>
    private static string LinkKey(StirrupState stirrups) => stirrups.Match(
        closedLink: link => FormattableString.Invariant($"{link.LegCount}"),
        smearedLinks: links => FormattableString.Invariant($"t{links.TransverseSpacing:F1}"));

    /// <summary>A stable, culture-free key for the geometry and the bars, with the bars sorted
    /// ordinally so their order in the layout doesn't matter.</summary>
    public static string KeyOverTheSameBars(GeometryState geometry, ReinforcementState reinforcement) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{GeometryKey(geometry)};{string.Join("|", reinforcement.Bars.Select(b => string.Create(CultureInfo.InvariantCulture, $"{b.X:F1},{b.Y:F1},{b.Diameter:F1}")).OrderBy(s => s, System.StringComparer.Ordinal))}");

    /// <summary>
    /// Each key starts with the shape, so sections of different shapes with equal dimensions never
    /// share a key. Dimensions are rounded to one decimal, so values differing only beyond that
    /// collide; a 300 by 500 rectangle gives "…:300.0x500.0". Girders are keyed by their type
    /// alone. Hollow-core and custom outlines are keyed only by their overall width and height.
    /// </summary>
    private static string GeometryKey(GeometryState geometry) => geometry.Match(
        rectangular: r => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{r.Width:F1}x{r.Height:F1}"),
        circular: c => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{c.Diameter:F1}"),
        tSection: t => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{t.FlangeWidth:F1}x{t.FlangeThickness:F1}x{t.WebWidth:F1}x{t.WebDepth:F1}"),
        invertedT: it => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{it.FlangeWidth:F1}x{it.FlangeThickness:F1}x{it.WebWidth:F1}x{it.WebDepth:F1}"),
        slabStrip: s => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{s.Height:F1}"),
        iGirder: g => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{g.GirderType}"),
        hollowCore: h => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{h.OverallWidth:F1}x{h.OverallHeight:F1}"),
        customOutline: co => string.Create(CultureInfo.InvariantCulture, $"{geometry.Shape}:{co.OverallWidth:F1}x{co.OverallHeight:F1}"));

    /// <summary>Returns <paramref name="state"/> with this candidate's geometry, reinforcement and
    /// stirrups.</summary>
    public ApplicationState AppliedTo(ApplicationState state) =>
        (state.WithGeometry(Geometry) with { Reinforcement = Reinforcement })
            .WithStirrups(Stirrups);

    /// <summary>True when <paramref name="state"/> has the same geometry as this candidate and its
    /// reinforcement and stirrups hash the same.</summary>
    public bool IsTheDesignOf(ApplicationState state) =>
        state.Geometry == Geometry
        && state.Reinforcement.ComputeHash() == Reinforcement.ComputeHash()
        && state.Stirrups.ComputeHash() == Stirrups.ComputeHash();
}
