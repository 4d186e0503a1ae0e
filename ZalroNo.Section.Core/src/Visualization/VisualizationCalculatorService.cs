using ZalroNo.Section.Core.Models;


namespace ZalroNo.Section.Core.Visualization;

// A world-space point or extent primitive.
public readonly record struct FitItem(double X, double Y, double Left, double Right, double Top, double Bottom) {
	/// <summary>
	/// A point has zero extent on every side.
	/// </summary>
	public static FitItem Point(double x, double y) => new(x, y, 0.0, 0.0, 0.0, 0.0);
	public static FitItem Point(Point2D p) => new(p.X, p.Y, 0.0, 0.0, 0.0, 0.0);
}

// A FitItem gated by zoom: included only when the gate length
// WorldLengthForGate×Zoom reaches 30 screen units; items without labels
// use +infinity, i.e. always.
public readonly record struct GatedFitItem(FitItem Item, double WorldLengthForGate) {
	public static GatedFitItem Always(FitItem item) => new(item, double.PositiveInfinity);

	/// <summary>
	/// A gate of 10 passes at zoom 3 (30) but not at 2.9; an infinite gate at zoom 0 gives NaN,
	/// which compares false.
	/// </summary>
	public bool IsIncludedAt(double zoom) => WorldLengthForGate * zoom >= 30.0;
}

public readonly record struct GlyphHalo(double Left, double Right, double Top, double Bottom);

public readonly record struct FlangeAndWebDimensions(double FlangeThickness_mm, double WebWidth_mm);
