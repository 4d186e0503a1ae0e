using LiveChartsCore.SkiaSharpView;

namespace ZalroNo.UI.Charts.Extensions;

/// <summary>
/// Axis utilities for UI chart interactions.
/// </summary>
public static class CartesianAxisExtensions
{
	/// <summary>
	/// Resets a zoomable axis back to automatic edge buffering.
	/// </summary>
	/// <param name="axis">The axis to reset.</param>
	public static void ResetZoom(this Axis axis)
	{
		// Clearing both limits returns the whole range to automatic scaling; clearing just one
		// would leave the other edge pinned.
		axis.MinLimit = null;
		axis.MaxLimit = null;
	}
}
