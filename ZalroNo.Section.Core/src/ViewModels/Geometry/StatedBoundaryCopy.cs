/*
 * Turns geometry and refusal values into the text the boundary window shows: coordinate column
 * headers, a one-line summary of each void, the selected void's heading, and the reasons an
 * outline or void is refused. Numbers are formatted in the current culture.
 */
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The words the boundary window wears, in one place their tests can name.
/// </summary>
public static class StatedBoundaryCopy
{
  public const string CornerIsBlank = "Give every point both coordinates.";
  public const string HoleHasNoPointsYet = "No points yet";

  /// <summary>
  /// Builds a header such as "X (mm)" from the axis letter; a null axis throws.
  /// </summary>
  public static string CoordinateColumn(DisplayAxis axis)
  {
    ArgumentNullException.ThrowIfNull(axis);
    return axis.Letter + " (mm)";
  }

  public static string Describe(VoidShape shape)
  {
    ArgumentNullException.ThrowIfNull(shape);

    // Circular voids show their diameter to at most one decimal; explicit voids show their
    // bounding box size and centre, rounded to whole millimetres. For example, a box from (10, 20)
    // to (50, 80) reads "40 × 60 mm at 30, 50".
    return shape.Match(
      circular: c =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture, "Circular, {0:0.#} mm", c.Diameter_mm),
      @explicit: e =>
      {
        var box = e.ResolveRing().Bounds;
        // The centre is the midpoint of the box's extremes: (10 + 50) / 2 = 30.
        var middleX = (box.MinX + box.MaxX).Millimeters / 2;
        var middleY = (box.MinY + box.MaxY).Millimeters / 2;

        return string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          "{0:0} × {1:0} mm at {2:0}, {3:0}",
          box.Width.Millimeters,
          box.Height.Millimeters,
          middleX,
          middleY);
      });
  }

  public static string SelectedVoidHeading(int number) =>
    string.Format(System.Globalization.CultureInfo.CurrentCulture, "VOID {0}", number);

  /// <summary>
  /// None maps to null, meaning there is no message to show.
  /// </summary>
  public static string WhyNotABoundary(BoundaryRingRefusal refusal) =>
    refusal switch
    {
      BoundaryRingRefusal.None => null,
      BoundaryRingRefusal.TooFewCorners => "A section boundary needs at least three points.",
      BoundaryRingRefusal.NoArea => "These points lie on one line, so they enclose no section.",
      BoundaryRingRefusal.SelfCrossing => "The boundary crosses itself. Reorder the points so it runs once around the section.",
      BoundaryRingRefusal.NotClosed => "The boundary does not come back to its first point.",
      BoundaryRingRefusal.Clockwise => "The boundary runs clockwise. Reverse the order of the points.",
    };

  /// <summary>
  /// What a hole that will not stand says, in the voice a person wrote — and what a
  /// <i>moved outline</i> is told when it would push one out.
  /// </summary>
  public static string WhyThisHoleDoesNotFit(VoidNestingRefusal refusal) =>
    refusal switch
    {
      VoidNestingRefusal.None => null,
      VoidNestingRefusal.ReachesOutsideOutline => "This void reaches outside the section. Move it inside the outline, or state a wider outline.",
      VoidNestingRefusal.HolesOverlap => "This void overlaps another one. Move them apart.",
    };

  /// <summary>
  /// Covers the same refusals as WhyThisHoleDoesNotFit, worded for an outline edit that would leave
  /// a void outside the outline.
  /// </summary>
  public static string WhyTheOutlineNoLongerHoldsItsHoles(VoidNestingRefusal refusal) =>
    refusal switch
    {
      VoidNestingRefusal.None => null,
      VoidNestingRefusal.ReachesOutsideOutline => "This outline no longer contains one of the section's voids. Put the point back, or move the void.",
      VoidNestingRefusal.HolesOverlap => "Two of the section's voids overlap.",
    };
}
