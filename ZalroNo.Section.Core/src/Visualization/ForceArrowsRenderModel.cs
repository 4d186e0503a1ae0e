/*
 * Groups six arrow visuals into one record and offers a default in which every arrow is hidden,
 * built by a factory that keeps each arrow's letter and id.
 */
using System.Collections.Generic;

namespace ZalroNo.Section.Core.Visualization;

public sealed record ForceArrowsRenderModel(
    ArrowVisual Mx,
    ArrowVisual My,
    ArrowVisual Vx,
    ArrowVisual Vy,
    ArrowVisual N,
    ArrowVisual T)
{
    public static ForceArrowsRenderModel Empty { get; } = new(
        ArrowFactory.Hidden("M", "",  "Mx"),
        ArrowFactory.Hidden("M", "",  "My"),
        ArrowFactory.Hidden("V", "",  "Vx"),
        ArrowFactory.Hidden("V", "",  "Vy"),
        ArrowFactory.Hidden("N", "",  "N"),
        ArrowFactory.Hidden("T", "",  "T"));

    /// <summary>
    /// Lists Vx, Vy, Mx, My, T, N, which is not the constructor's parameter order.
    /// </summary>
    public IReadOnlyList<ArrowVisual> AllArrows => [Vx, Vy, Mx, My, T, N];
}

internal static class ArrowFactory
{
    /// <summary>
    /// Everything except letter, subscript and id gets an empty, false or fixed default.
    /// </summary>
    public static ArrowVisual Hidden(string letter, string subscript, string id) =>
        new(letter, subscript, string.Empty, false, false, [], default, 1d, 1d, -1d, null, null, id, null);
}
