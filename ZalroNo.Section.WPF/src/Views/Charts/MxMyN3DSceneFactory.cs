using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ZalroNo.Section.WPF.Theming;
using HelixToolkit.Geometry;
using HelixToolkit.Wpf;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Services;

namespace ZalroNo.Section.WPF.Views.Charts;

/// <summary>
/// <b>Per-axes M-M-N 3D builders</b>: which mesh / visuals belong where, independent
/// of which window currently hosts them. Holds nothing but stateless builders plus
/// the shared sphere-mesh cache.
/// </summary>
internal static class MxMyN3DSceneFactory
{
	/// <summary>
	/// Every sphere in the 3D view is this size (radius, model units).
	/// </summary>
	public const double LoadCaseSphereRadius = 10.0;

	private const double RaySolidThickness = 3.0;
	private const double RayDashedThickness = 2.0;
	private const double RayEpsilon = 1e-6;

	private const double AxisLabelFontSize = 14.0;

	// Arrow scale-down: keeps arrows legible across the wide camera range
	// (predefined views vs. deep zoom). The reference distance is proportional to base diameter.
	private const double ArrowScaleReferenceAxisLengths = 2.7696793002915454;
	private const double ArrowScaleMin = 0.7;
	private const double ArrowScaleMax = 1.5;

	// Reference grid line thickness relative to grid size; keeps lines subtle.
	private const double GridLineThicknessFraction = 0.00036443148688046647;

	/// <summary>
	/// Lazy-cached unit sphere (radius 1, 16×16 segments) reused for every load-case
	/// marker via per-instance Transform3DGroup (Scale → Translate).
	/// </summary>
	private static readonly Lazy<MeshGeometry3D> SharedSphereMesh = new(() =>
	{
		MeshBuilder builder = new(false, false, false);
		builder.AddSphere(new Point3D(0, 0, 0).ToVector3(), 1.0f, 16, 16);
		MeshGeometry3D mesh = builder.ToMesh().ToWndMeshGeometry3D(false);
		// Frozen so the one mesh can be shared by every marker without copies and cannot be
		// modified afterwards.
		mesh.Freeze();
		return mesh;
	});

	/// <summary>
	/// Returns the cached unit-sphere mesh shared across every load-case marker.
	/// Callers wrap it in a GeometryModel3D + per-instance Transform3DGroup.
	/// </summary>
	public static MeshGeometry3D GetSharedSphereMesh() => SharedSphereMesh.Value;

	public static GeometryModel3D CreateSurfaceModel(MeshGeometry3D mesh)
	{
		MaterialGroup material = new();
		material.Children.Add(new DiffuseMaterial(new SolidColorBrush(Interaction3DPalette.SurfaceFill)));
		material.Children.Add(new SpecularMaterial(new SolidColorBrush(Colors.White), 40));

		return new GeometryModel3D
		{
			Geometry = mesh,
			Material = material,
			BackMaterial = material
		};
	}

	public static GeometryModel3D CreateWireframeModel(MeshGeometry3D mesh)
	{
		// Without a BackMaterial, faces seen from behind are not drawn.
		return new GeometryModel3D
		{
			Geometry = mesh,
			Material = new DiffuseMaterial(new SolidColorBrush(Interaction3DPalette.Wireframe))
		};
	}

	public static void UpdateAxisLabels(AxesVisuals axes)
	{
		Color labelColor = Interaction3DPalette.AxisLabel;
		// Uses the same texts, font size and colour as BuildAxes, so the labels stay consistent
		// with the ones first built.
		MathBillboard.Update(axes.MxLabel, AxisLabels.MomentH_Math_kNm, AxisLabelFontSize, labelColor);
		MathBillboard.Update(axes.MyLabel, AxisLabels.MomentV_Math_kNm, AxisLabelFontSize, labelColor);
		MathBillboard.Update(axes.NLabel, AxisLabels.Axial_Math_kN, AxisLabelFontSize, labelColor);
	}

	public static AxesVisuals BuildAxes(MxMyN3DAxesSpec spec)
	{
		if (spec is null)
		{
			// A null spec yields null axes, so callers must check before use.
			return null;
		}
		double l = spec.AxisLength;
		double baseDiameter = spec.BaseDiameter;
		double labelOffset = spec.LabelOffset;

		ArrowVisual3D xArrow = new() { Point1 = new Point3D(0, 0, 0), Point2 = new Point3D(l, 0, 0), Diameter = baseDiameter, Fill = new SolidColorBrush(Interaction3DPalette.AxisX) };
		ArrowVisual3D yArrow = new() { Point1 = new Point3D(0, 0, 0), Point2 = new Point3D(0, l, 0), Diameter = baseDiameter, Fill = new SolidColorBrush(Interaction3DPalette.AxisY) };
		ArrowVisual3D zArrow = new() { Point1 = new Point3D(0, 0, 0), Point2 = new Point3D(0, 0, l), Diameter = baseDiameter, Fill = new SolidColorBrush(Interaction3DPalette.AxisZ) };
		Color labelColor = Interaction3DPalette.AxisLabel;

		BillboardVisual3D mxLabel = MathBillboard.Create(AxisLabels.MomentH_Math_kNm, new Point3D(labelOffset, 0, 0), AxisLabelFontSize, labelColor);
		BillboardVisual3D myLabel = MathBillboard.Create(AxisLabels.MomentV_Math_kNm, new Point3D(0, labelOffset, 0), AxisLabelFontSize, labelColor);
		BillboardVisual3D nLabel = MathBillboard.Create(AxisLabels.Axial_Math_kN, new Point3D(0, 0, labelOffset), AxisLabelFontSize, labelColor);

		double gridSize = spec.GridSize;
		GridLinesVisual3D grid = new()
		{
			MinorDistance = spec.MinorGridDistance,
			MajorDistance = spec.MajorGridDistance,
			Width = gridSize,
			Length = gridSize,
			Thickness = gridSize * GridLineThicknessFraction,
			Center = new Point3D(0, 0, 0),
			Normal = new Vector3D(0, 0, 1),
			Fill = new SolidColorBrush(Interaction3DPalette.GridLine),
		};

		// All holds every visual for adding to the scene. The named handles point to the same
		// instances, for later label and diameter updates.
		return new AxesVisuals(
			new Visual3D[] { xArrow, yArrow, zArrow, mxLabel, myLabel, nLabel, grid },
			xArrow, yArrow, zArrow, mxLabel, myLabel, nLabel,
			baseDiameter);
	}

	/// <summary>
	/// Picks an arrow scale (clamped between <see cref="ArrowScaleMin"/> and
	/// <see cref="ArrowScaleMax"/>) from the current camera distance and applies it to
	/// the diameter of all three axis arrows. Non-finite distances are ignored.
	/// </summary>
	public static void UpdateArrowScaleForCameraDistance(AxesVisuals axes, double cameraDistance)
	{
		// Leaves the current diameters unchanged.
		if (!double.IsFinite(cameraDistance))
		{
			return;
		}
		// The reference distance is 60 base diameters times a fixed factor. For example, a base
		// diameter of 1 gives about 166.2, so a camera distance of 83 gives 0.5, clamped up to
		// 0.7, and a distance of 300 gives 1.8, clamped down to 1.5.
		double referenceDistance = axes.BaseDiameter * 60.0 * ArrowScaleReferenceAxisLengths;
		// A zero or negative base diameter would divide by zero, so it falls back to the largest
		// scale instead.
		double scale = referenceDistance > 0
			? Math.Clamp(cameraDistance / referenceDistance, ArrowScaleMin, ArrowScaleMax)
			: ArrowScaleMax;
		double diameter = axes.BaseDiameter * scale;
		axes.XArrow.Diameter = diameter;
		axes.YArrow.Diameter = diameter;
		axes.ZArrow.Diameter = diameter;
	}

	public static Point3D ToPoint3D(RenderPoint3D p)
	{
		return new Point3D(p.X, p.Y, p.Z);
	}

	public static Point3D ToPoint3D(this Interaction3DPoint p, double zScale)
	{
		// Mx maps to X and My maps to Y. N is mapped to Z through NToZ with the given scale.
		return new Point3D(p.Mx_kNm, p.My_kNm, MxMyN3DRenderer.NToZ(p.N_kN, zScale));
	}

	public static RayLine3D ToRayLine(LoadPathLeg leg, double zScale)
	{
		Point3D start = ToPoint3D(leg.Start, zScale);
		Point3D applied = ToPoint3D(leg.Applied, zScale);
		Point3D capacity = ToPoint3D(leg.Capacity, zScale);

		// "Nearest" = closer to the start of the leg; "farthest" = the other end.
		bool appliedIsNearest = (applied - start).LengthSquared <= (capacity - start).LengthSquared;
		return appliedIsNearest
			? new RayLine3D(start, applied, capacity)
			: new RayLine3D(start, capacity, applied);
	}

	/// <summary>
	/// Builds a sphere visual for a utilization point at the given position. Every load case is the
	/// same radius (<see cref="LoadCaseSphereRadius"/>) unless a radius is given.
	/// </summary>
	public static ModelVisual3D BuildSphereVisual(Point3D position, Color color, string tooltipText, double radius = LoadCaseSphereRadius)
	{
		MeshGeometry3D sphereMesh = SharedSphereMesh.Value;

		DiffuseMaterial material = new(new SolidColorBrush(color));
		// Frozen because the material never changes after creation. The transform is left unfrozen
		// because SetSphereScale mutates it.
		material.Freeze();

		GeometryModel3D geomModel = new()
		{
			Geometry = sphereMesh,
			Material = material,
			// Per-instance transform: scale unit sphere to the radius, translate to position.
			// SetSphereScale changes the scale part later.
			Transform = new Transform3DGroup
			{
				Children =
				{
					new ScaleTransform3D(radius, radius, radius),
					new TranslateTransform3D(position.X, position.Y, position.Z)
				}
			}
		};

		ModelVisual3D visual = new() { Content = geomModel };
		// ModelVisual3D has no Tag property of its own, so the tooltip text is stored through
		// FrameworkElement.TagProperty.
		visual.SetValue(FrameworkElement.TagProperty, tooltipText);
		return visual;
	}

	/// <summary>
	/// Sphere coloured by utilization status, with a tooltip showing the utilization ratio.
	/// </summary>
	public static ModelVisual3D BuildLoadCaseSphere(LoadCaseSphereVisual sphere)
	{
		return BuildSphereVisual(
			position: ToPoint3D(sphere.Position),
			color: UtilizationCalculator.GetUtilizationColor(sphere.Status),
			tooltipText: AxisLabels.Format3DTooltip(sphere.Name, sphere.N_kN, sphere.Mx_kNm, sphere.My_kNm, "\nUtil|" + Expr.FormatPercentText(sphere.Ratio) + "|"),
			radius: LoadCaseSphereRadius);
	}

	/// <summary>
	/// Neutral-coloured sphere + tooltip for a SLS-only context point. Reuses the same
	/// shared mesh / scale machinery as utilization spheres.
	/// </summary>
	public static ModelVisual3D BuildSlsContextSphere(SlsContextSphereVisual sphere)
	{
		return BuildSphereVisual(
			position: ToPoint3D(sphere.Position),
			color: UtilizationPalette.Neutral,
			tooltipText: AxisLabels.Format3DTooltip(sphere.Name, sphere.N_kN, sphere.Mx_kNm, sphere.My_kNm, $"\nLimit state|{sphere.LimitStateName}|"),
			radius: LoadCaseSphereRadius);
	}

	public static Visual3D FindSelectedSphere(
		IReadOnlyDictionary<Visual3D, Guid> sphereToLoadCaseId,
		Guid? selectedLoadCaseId)
	{
		if (selectedLoadCaseId is null)
		{
			return null;
		}
		// This is a linear scan. If several spheres share the ID, the first one in enumeration
		// order is returned.
		foreach (KeyValuePair<Visual3D, Guid> kvp in sphereToLoadCaseId)
		{
			if (kvp.Value == selectedLoadCaseId.Value)
			{
				return kvp.Key;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the per-instance scale on a sphere. Multiplies the unit sphere mesh to the
	/// requested radius. Call from hover/selection logic to grow/shrink the visual.
	/// </summary>
	public static void SetSphereScale(Visual3D visual, double radius)
	{
		// Relies on the group layout from BuildSphereVisual, with the scale as the first child.
		// Any other visual is left unchanged.
		if (visual is ModelVisual3D mv
			&& mv.Content is GeometryModel3D gm
			&& gm.Transform is Transform3DGroup group
			&& group.Children[0] is ScaleTransform3D scale)
		{
			// A uniform scale keeps the sphere round, so ScaleX alone is enough to read the radius
			// back.
			scale.ScaleX = scale.ScaleY = scale.ScaleZ = radius;
		}
	}

	/// <summary>Reads back the per-instance scale on a sphere (for hover grow/shrink logic).</summary>
	public static double GetSphereScale(Visual3D visual)
	{
		if (visual is ModelVisual3D mv
			&& mv.Content is GeometryModel3D gm
			&& gm.Transform is Transform3DGroup group
			&& group.Children[0] is ScaleTransform3D scale)
		{
			return scale.ScaleX;
		}
		// Visuals not built by BuildSphereVisual report the default radius.
		return LoadCaseSphereRadius;
	}

	public static ModelVisual3D BuildSliceVisual(MeshGeometry3D mesh)
	{
		return new ModelVisual3D
		{
			Content = new GeometryModel3D
			{
				Geometry = mesh,
				Material = new DiffuseMaterial(new SolidColorBrush(Interaction3DPalette.Slice))
			}
		};
	}

	public static LinesVisual3D BuildSolidRaySegment(Point3D from, Point3D to, Color color)
	{
		return new LinesVisual3D
		{
			Color = color,
			Thickness = RaySolidThickness,
			Points = new Point3DCollection { from, to }
		};
	}

	public static LinesVisual3D BuildDashedRaySegment(Point3D from, Point3D to, Color color)
	{
		// Dash and gap lengths are fixed fractions of the span, so the dash count does not
		// depend on how far the ray travels. (The dash pattern is a VISUAL aid, not numeric data.)
		Vector3D direction = to - from;
		double totalLength = direction.Length;
		// A zero-length span returns null rather than an empty visual, so callers must check for
		// null.
		if (totalLength < RayEpsilon)
		{
			return null;
		}
		direction.Normalize();

		double dashLength = totalLength * 0.08;
		double gapLength = totalLength * 0.05;
		double advance = dashLength + gapLength;

		LinesVisual3D lines = new() { Color = color, Thickness = RayDashedThickness };
		Point3DCollection points = lines.Points;
		// Each step advances 13% of the span, so a ray always gets about eight dashes. For
		// example, t = 0, 0.13, …, 0.91 of the span gives eight dashes, and the last one ends at
		// 0.99. Points are added in from/to pairs, one pair per dash.
		for (double t = 0; t < totalLength; t += advance)
		{
			// Clips a dash that would run past the end point.
			double dashEnd = Math.Min(t + dashLength, totalLength);
			points.Add(from + direction * t);
			points.Add(from + direction * dashEnd);
		}
		return lines;
	}

	/// <summary>
	/// True when the ray has an interior span worth dashing (i.e. nearest and farthest
	/// differ materially).
	/// </summary>
	public static bool NeedsDashedSegment(Point3D nearest, Point3D farthest)
	{
		// Uses the same epsilon as BuildDashedRaySegment, so a true result means that method will
		// not return null for the same points.
		return (farthest - nearest).Length > RayEpsilon;
	}

	/// <summary>
	/// Immutable bundle of axes geometry: every visual to add to the scene plus the
	/// per-arrow and per-label handles for later label updates and camera-driven scale-down.
	/// </summary>
	public sealed record AxesVisuals(
		IReadOnlyList<Visual3D> All,
		ArrowVisual3D XArrow,
		ArrowVisual3D YArrow,
		ArrowVisual3D ZArrow,
		BillboardVisual3D MxLabel,
		BillboardVisual3D MyLabel,
		BillboardVisual3D NLabel,
		double BaseDiameter);
}
