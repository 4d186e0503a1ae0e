using System;
using System.Windows;
using LiveChartsCore.Measure;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
///     The px = m mapping along a member: its length laid over a surface's
///     width, inset by a fixed gutter on each end, so every painter and chart
///     of the member draws on the same scale.
/// </summary>
/// <remarks>
///     <para>
///         x runs from the pixel at 0 m to the pixel at lᵤ.
///     </para>
///     <para>
///         A width that cannot hold both gutters, or a length that is not
///         positive, has no axis.
///     </para>
/// </remarks>
public sealed record MemberAxis
{
    /// <summary>
    ///     The space the forced margin takes on each end — 64 at the left,
    ///     24 at the right.
    /// </summary>
    public const double LeftGutter = 64;

    public const double RightGutter = 24;

    /// <param name="width">
    ///     The surface's measured width, in pixels.
    /// </param>
    /// <param name="length_m">The member's length, lᵤ, in metres.</param>
    /// <returns>
    ///     The axis over [64, width − 24] px, or null when the width cannot
    ///     hold both gutters or length_m is not positive.
    /// </returns>
    public static MemberAxis? Of(double width,
        double length_m)
    {
        // Negated comparisons also reject NaN. The width must be strictly wider than 88, so Span
        // is always positive and the divisions in XAt and MetresAt never divide by zero.
        if (!(length_m > 0) || !(width > LeftGutter + RightGutter))
        {
            return null;
        }

        // For a width of 400 and 8 m: Left 64, Right 376, Span 312; XAt(2) = 64 + 2·312/8 = 142,
        // and MetresAt(30) clamps to 0.
        return new MemberAxis(LeftGutter, width - RightGutter, length_m);
    }

    /// <summary>The axis of a laid-out surface whose width is its own.</summary>
    public static MemberAxis? Of(FrameworkElement surface,
        double length_m)
    {
        ArgumentNullException.ThrowIfNull(surface);

        // ActualWidth is 0 before layout, so this gives null until the surface has been measured.
        return Of(surface.ActualWidth, length_m);
    }

    /// <summary>
    ///     The chart margin that pins a chart's plot area inside the gutters,
    ///     with the given top and bottom.
    /// </summary>
    public static Margin ChartMargin(double top,
        double bottom) =>
        new((float)LeftGutter, (float)top, (float)RightGutter, (float)bottom);

    /// <summary>The px = m scale: x along the member, lᵤ over the span.</summary>
    public double XAt(double x_m) => this.Left + (x_m * this.Span / this.Length_m);

    /// <summary>
    ///     The metres an x-pixel lands on, clamped to the member, so a pointer
    ///     dragged past an end holds at that end.
    /// </summary>
    public double MetresAt(double x) =>
        Math.Clamp((x - this.Left) / this.Span * this.Length_m, 0, this.Length_m);

    /// <param name="left">The x-pixel of x = 0 m.</param>
    /// <param name="right">
    ///     The x-pixel of x = lᵤ.
    /// </param>
    /// <param name="length_m">lᵤ, in metres.</param>
    private MemberAxis(double left,
        double right,
        double length_m)
    {
        this.Left = left;
        this.Right = right;
        this.Length_m = length_m;
    }

    public double Left { get; }

    public double Right { get; }

    /// <summary>The member's length, lᵤ, in metres.</summary>
    public double Length_m { get; }

    /// <summary>
    ///     The usable span, in pixels: Right − Left. The scale lᵤ runs over.
    /// </summary>
    public double Span => this.Right - this.Left;
}
