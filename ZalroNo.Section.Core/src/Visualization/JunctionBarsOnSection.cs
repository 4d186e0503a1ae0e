using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// The flange transverse reinforcement drawn over the whole section outline — one bar
/// across each flange junction.
/// <para>
/// <b>Relation to <see cref="JunctionBarsFigure"/>.</b> That one is the figure of the
/// junction alone, cropped to it; this one adds only the bars to the whole section figure.
/// </para>
/// </summary>
/// <param name="Bars">The bars, absolute mm, in the section figure's outline coordinates.</param>
/// <param name="Diameter_mm">The transverse bar's diameter mm.</param>
/// <param name="Spacing_mm">The transverse spacing mm.</param>
/// <param name="IsLedge">Whether the geometry is an inverted T.</param>
public sealed record JunctionBarsOnSection(IReadOnlyList<SectionFigure.Segment> Bars,
    double Diameter_mm, double Spacing_mm, bool IsLedge);
