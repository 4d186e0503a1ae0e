using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// A reinforcement bar as the viewer draws it: its circle and the callout beside it, together.
///
/// This is the framework-free form of a bar. In WPF terms a bar is an ellipse <em>and</em> a
/// label — two elements, toggled together, decorated per state. Here it is one value, so nothing
/// downstream has to remember to keep the two in step.
/// </summary>
/// <param name="Circle">The bar's circle.</param>
/// <param name="LabelText">The callout's text.</param>
/// <param name="LabelPosition">Where the callout sits, in the same space as the circle.</param>
/// <param name="Id">The domain bar this was built from, or <see langword="null"/> for a
/// hypothetical bar a rule synthesised to preview a change that hasn't been saved.</param>
public sealed record BarVisual(SectionFigure.Circle Circle, string LabelText, Point2D LabelPosition, Guid? Id);
