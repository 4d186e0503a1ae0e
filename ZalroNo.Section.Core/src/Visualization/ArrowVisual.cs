using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Platform-independent coordinates for an arrow visual. One instance describes a single variable's arrow
/// for the current geometry: a variable-letter label, an optional subscript on the letter, and the arrow
/// outline(s). A host can render the visual as given, with no arrow geometry of its own.
/// </summary>
public sealed record ArrowVisual(
    string VariableLetter,             // "V", "h", "As", ...
    string Subscript,                  // "1", "f", ... ("" = none)
    string ValueText,                  // formatted value with its unit
    bool IsVisible,                    // whether the arrow is shown
    bool IsLabelVisible,               // whether the value label is shown
    IReadOnlyList<ArrowFigure> Figures, // arrow head / shaft outlines
    Point2D LabelPosition,             // top-left of the variable letter
    double StrokeThickness,            // drawing stroke thickness, model units
    double LabelScaleX,                // label scale along X
    double LabelScaleY,                // label scale along Y
    Point2D? LeaderStart = null,          // optional leader start point
    Point2D? LeaderEnd = null,            // optional leader end point
    string Id = "",                    // stable element key
    Rect2D? LabelBounds = null);          // optional model-unit envelope of the laid-out label

/// <summary>
/// The outline of one arrow part: head, shaft, or the combined arrow outline.
/// </summary>
public sealed record ArrowFigure(
    IReadOnlyList<Point2D> Points, // outline corner points
    bool IsClosed,                    // whether the outline is closed
    bool IsFilled);                   // whether the outline is filled
