using ZalroNo.Section.Core.State;

using Math = System.Math;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The faces a section's bar runs sit on, stated from the bottom-left of the bounding box -
/// width is <c>x</c>, height is the full depth <c>y</c> - so that nothing downstream carries a
/// section type's own frame.
/// </summary>
public static class SectionBarRuns
{
	/// <summary>A sheet has a layer and no second one.</summary>
	const double FlangeRowIsSingle = 0;

	/// <summary>The bottom face a region's bars sit on.</summary>
	public static BarRun.Row Bottom(GeometryState geometry, double cover_mm) => geometry.Match(
		rectangular => Halved(BarRun.BottomOfBoundingBox(rectangular.OverallWidth, rectangular.OverallHeight, cover_mm)),
		Unsupported<CircularGeometryState, BarRun.Row>,
		t => WebRun(t.FlangeWidth, t.WebWidth, cover_mm) with { FaceY_mm = cover_mm, InwardSign = 1, Depth_mm = t.WebDepth - cover_mm },
		t => new BarRun.Row { LeftFaceX_mm = cover_mm, RightFaceX_mm = t.FlangeWidth - cover_mm, FaceY_mm = cover_mm, InwardSign = 1, Depth_mm = 0 },
		slab => Halved(BarRun.BottomOfBoundingBox(slab.OverallWidth, slab.OverallHeight, cover_mm)),
		girder => new BarRun.Row { LeftFaceX_mm = cover_mm, RightFaceX_mm = girder.OverallWidth - cover_mm, FaceY_mm = cover_mm, InwardSign = 1, Depth_mm = 0 },
		Unsupported<HollowCoreGeometryState, BarRun.Row>,
		Unsupported<CustomOutlineGeometryState, BarRun.Row>);

	/// <summary>The top face a region's bars sit on.</summary>
	public static BarRun.Row Top(GeometryState geometry, double cover_mm) => geometry.Match(
		rectangular => Halved(BarRun.TopOfBoundingBox(rectangular.OverallWidth, rectangular.OverallHeight, cover_mm)),
		Unsupported<CircularGeometryState, BarRun.Row>,
		t => new BarRun.Row { LeftFaceX_mm = cover_mm, RightFaceX_mm = t.FlangeWidth - cover_mm, FaceY_mm = t.OverallHeight - cover_mm, InwardSign = -1, Depth_mm = 0 },
		t => WebRun(t.FlangeWidth, t.WebWidth, cover_mm) with { FaceY_mm = t.OverallHeight - cover_mm, InwardSign = -1, Depth_mm = t.WebDepth - cover_mm },
		slab => Halved(BarRun.TopOfBoundingBox(slab.OverallWidth, slab.OverallHeight, cover_mm)),
		girder => { (double flange, double width, _, _, _, _, _, _) = IGirderGeometryState.GetDimensions(girder.GirderType); double half = (width - flange) / 2; return new() { LeftFaceX_mm = half + cover_mm, RightFaceX_mm = half + flange - cover_mm, FaceY_mm = girder.OverallHeight - cover_mm, InwardSign = -1, Depth_mm = 0 }; },
		Unsupported<HollowCoreGeometryState, BarRun.Row>,
		Unsupported<CustomOutlineGeometryState, BarRun.Row>);

	/// <summary>A pile's bars go on a ring.</summary>
	public static BarRun.Ring Ring(CircularGeometryState geometry, double cover_mm) => new()
	{
		CentreX_mm = geometry.Diameter / 2,
		CentreY_mm = geometry.Diameter / 2,
		CoverRadius_mm = (geometry.Diameter / 2) - cover_mm,
	};

	/// <summary>The vertical faces a section's bar runs sit on, between the lower and the upper bar centres.</summary>
	public static BarRun.Faces Sides(GeometryState geometry, double cover_mm, double lowerBarCentreY_mm, double upperBarCentreY_mm) => geometry.Match(
		rectangular => BarRun.SidesOfBoundingBox(rectangular.OverallWidth, cover_mm, lowerBarCentreY_mm, upperBarCentreY_mm),
		Unsupported<CircularGeometryState, BarRun.Faces>,
		t => WebFaces(t.FlangeWidth, t.WebWidth, cover_mm, lowerBarCentreY_mm, Math.Min(upperBarCentreY_mm, t.WebDepth - cover_mm)),
		t => WebFaces(t.FlangeWidth, t.WebWidth, cover_mm, Math.Max(lowerBarCentreY_mm, t.FlangeThickness + cover_mm), upperBarCentreY_mm),
		slab => BarRun.SidesOfBoundingBox(slab.OverallWidth, cover_mm, lowerBarCentreY_mm, upperBarCentreY_mm),
		girder => { (_, _, double web, _, _, _, _, _) = IGirderGeometryState.GetDimensions(girder.GirderType); return WebFaces(girder.OverallWidth, web, cover_mm, lowerBarCentreY_mm, upperBarCentreY_mm); },
		Unsupported<HollowCoreGeometryState, BarRun.Faces>,
		Unsupported<CustomOutlineGeometryState, BarRun.Faces>);

	/// <summary>A run with half its depth.</summary>
	static BarRun.Row Halved(BarRun.Row run) => run with { Depth_mm = run.Depth_mm / 2 };

	/// <summary>A web's run: cover inside the web's faces, the web centred in the flange width, with no face height or depth yet stated.</summary>
	static BarRun.Row WebRun(double flangeWidth_mm, double webWidth_mm, double cover_mm)
	{
		// The web sits centred in the flange width, so its left face is half the spare width in.
		// For example, a 600 flange with a 200 web gives a left face at 200, and with 40 cover the
		// bar faces are at 240 and 360.
		double left = (flangeWidth_mm - webWidth_mm) / 2;
		// FaceY_mm, InwardSign and Depth_mm are placeholders. Both callers replace all three with
		// a with-expression: the bottom run of a T and the top run of an inverted T.
		return new() { LeftFaceX_mm = left + cover_mm, RightFaceX_mm = left + webWidth_mm - cover_mm, FaceY_mm = 0, InwardSign = 1, Depth_mm = 0 };
	}

	/// <summary>A web's vertical faces: cover inside the web's faces, the web centred in the flange width, on its own two layer centres.</summary>
	static BarRun.Faces WebFaces(double flangeWidth_mm, double webWidth_mm, double cover_mm, double lowerBarCentreY_mm, double upperBarCentreY_mm)
	{
		// This uses the same centring as WebRun. The girder passes its overall width as the flange
		// width, so its web is centred in the whole section.
		double left = (flangeWidth_mm - webWidth_mm) / 2;
		// The layer centres pass through as given. The T and inverted T callers clamp them first
		// so the side bars stay within the web. A T's upper centre is at most WebDepth less cover,
		// and an inverted T's lower centre is at least FlangeThickness plus cover.
		return new() { LeftFaceX_mm = left + cover_mm, RightFaceX_mm = left + webWidth_mm - cover_mm, LowerBarCentreY_mm = lowerBarCentreY_mm, UpperBarCentreY_mm = upperBarCentreY_mm };
	}

	/// <summary>A section type no search places bars on: its faces do not exist as a thing apart.</summary>
	internal static TResult Unsupported<TGeometry, TResult>(TGeometry geometry) where TGeometry : GeometryState =>
		throw new System.NotSupportedException("A section search places bars on a bottom, a top and two side faces; a " + geometry.SectionType + " has none.");
}
