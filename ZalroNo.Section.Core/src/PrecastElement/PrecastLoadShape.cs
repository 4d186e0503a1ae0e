using System;
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The user's *drawing* of one load on an element: a placement + a shape +
/// magnitudes, all stated relative to that element. It is not a bound load
/// — the <see cref="LoadAction"/> and stage window are supplied at apply time.
/// </summary>
[JsonDerivedType(typeof(PrecastLoadShape.Uniform), "uniform")]
[JsonDerivedType(typeof(PrecastLoadShape.Trapezoid), "trapezoid")]
[JsonDerivedType(typeof(PrecastLoadShape.Line), "line")]
[JsonDerivedType(typeof(PrecastLoadShape.Point), "point")]
[JsonDerivedType(typeof(PrecastLoadShape.LedgeLine), "ledgeLine")]
public abstract record PrecastLoadShape
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the five
    /// JsonDerivedType tags cover every shape. The tag strings are stored in saved drawings, so
    /// renaming one stops older JSON from reading back.
    /// </summary>
    private PrecastLoadShape()
    {
    }

    /// <summary>A flat pressure over an Along × Across footprint.</summary>
    /// <param name="Along">How far along the element it runs.</param>
    /// <param name="Across">How far across the element it runs.</param>
    /// <param name="Downward_kNPerM2">Magnitude along the resting direction (negative pushes up/off the bottom).</param>
    public sealed record Uniform(
        PrecastExtent Along,
        PrecastPlacement Across,
        double Downward_kNPerM2) : PrecastLoadShape
    {
        /// <summary>
        /// Across can be any placement, so it becomes a footprint rather than a strip.
        /// </summary>
        public override MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window) =>
            new MemberLoad.Uniform(id, action, window, Along.ToExtent(), Across.ToFootprint(), Downward_kNPerM2);
    }

    /// <summary>A linearly tapering pressure over an Along × Across footprint.</summary>
    /// <param name="Along">How far along the element it runs.</param>
    /// <param name="Across">How far across the element it runs.</param>
    /// <param name="StartDownward_kNPerM2">Start magnitude (negative pushes up/off the bottom).</param>
    /// <param name="EndDownward_kNPerM2">End magnitude (negative pushes up/off the bottom).</param>
    public sealed record Trapezoid(
        PrecastExtent Along,
        PrecastPlacement Across,
        double StartDownward_kNPerM2,
        double EndDownward_kNPerM2) : PrecastLoadShape
    {
        /// <summary>
        /// The shape is called Trapezoid but maps to MemberLoad.Trapezoidal. Start and end
        /// magnitudes keep their order, so swapping them flips the taper.
        /// </summary>
        public override MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window) =>
            new MemberLoad.Trapezoidal(id, action, window, Along.ToExtent(), Across.ToFootprint(), StartDownward_kNPerM2, EndDownward_kNPerM2);
    }

    /// <summary>A linear load along the element on one placed strip.</summary>
    /// <param name="Along">How far along the element it runs.</param>
    /// <param name="Across">The strip it sits on.</param>
    /// <param name="Downward_kNPerM">Magnitude along the resting direction (negative pushes up/off the bottom).</param>
    public sealed record Line(
        PrecastExtent Along,
        PrecastPlacement.Strip Across,
        double Downward_kNPerM) : PrecastLoadShape
    {
        /// <summary>
        /// Across is typed as a Strip, so a line load can never cover a full footprint and only
        /// ToStrip is needed.
        /// </summary>
        public override MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window) =>
            new MemberLoad.Line(id, action, window, Along.ToExtent(), Across.ToStrip(), Downward_kNPerM);
    }

    /// <summary>A point load on one placed strip at a coordinate along the element.</summary>
    /// <param name="X_m">Coordinate along the element, in metres.</param>
    /// <param name="Across">The strip it sits on.</param>
    /// <param name="Downward_kN">Magnitude along the resting direction (negative pushes up/off the bottom).</param>
    /// <param name="OnTheTopFace">Whether it is stated on the element's top face.</param>
    public sealed record Point(
        double X_m,
        PrecastPlacement.Strip Across,
        double Downward_kN,
        bool OnTheTopFace = false) : PrecastLoadShape
    {
        /// <summary>
        /// OnTheTopFace is set through an object initializer, not the constructor, so leaving it
        /// out here would quietly give the member load its own default. A drawing saved without
        /// this field reads back as false.
        /// </summary>
        public override MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window) =>
            new MemberLoad.Point(id, action, window, X_m, Across.ToStrip(), Downward_kN) { OnTheTopFace = OnTheTopFace };
    }

    /// <summary>
    /// A line load along the element whose two ledges may each carry a different magnitude,
    /// each read off its own built-up slab. It resolves per ledge via <see cref="MemberLoad.LedgeLine"/>.
    /// </summary>
    /// <param name="Along">How far along the element it runs.</param>
    /// <param name="LeftDownward_kNPerM">Magnitude along the resting direction (negative pushes up/off the bottom) read off the LEFT built-up slab.</param>
    /// <param name="RightDownward_kNPerM">Magnitude along the resting direction (negative pushes up/off the bottom) read off the RIGHT built-up slab.</param>
    /// <param name="LeftSlabSpan_m">The LEFT built-up slab's own span, or null when not set.</param>
    /// <param name="RightSlabSpan_m">The RIGHT built-up slab's own span, or null when not set.</param>
    public sealed record LedgeLine(
        PrecastExtent Along,
        double LeftDownward_kNPerM,
        double RightDownward_kNPerM,
        double? LeftSlabSpan_m,
        double? RightSlabSpan_m) : PrecastLoadShape
    {
        /// <summary>
        /// There is no Across placement because the two ledges are the placement. Left and right go
        /// through in the same order, and a null span passes into LedgeSlabSpans unchanged.
        /// </summary>
        public override MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window) =>
            new MemberLoad.LedgeLine(id, action, window, Along.ToExtent(), LeftDownward_kNPerM, RightDownward_kNPerM, new LedgeSlabSpans(LeftSlabSpan_m, RightSlabSpan_m));
    }

    /// <summary>The shape rendered against <paramref name="id"/>, <paramref name="action"/> and <paramref name="window"/>.</summary>
    /// <param name="id">The member-load id.</param>
    /// <param name="action">The pattern action.</param>
    /// <param name="window">The inclusive stage window.</param>
    public abstract MemberLoad ToMemberLoad(Guid id, LoadAction action, StageWindow window);
}
