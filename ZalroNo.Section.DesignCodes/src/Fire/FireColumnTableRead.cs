using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// What the reader actually did, for the trace: the minimum face width and axis distance the
/// chosen cell carried, and whether the eight-bar spread of n = 0,7 was used.
/// </summary>
/// <param name="B_min">Minimum column width for the class (mm).</param>
/// <param name="A_tab">Axis distance for the class (mm).</param>
/// <param name="ReadsEightBarCell">True where the n = 0,7 reading had to stand in for an
/// eight-bar spread that is too small to hold four bars (EN 1992-1-2 Annex C ¶C(4)).</param>
public sealed record FireColumnTableRead(StepExpr B_min, StepExpr A_tab, bool ReadsEightBarCell);
