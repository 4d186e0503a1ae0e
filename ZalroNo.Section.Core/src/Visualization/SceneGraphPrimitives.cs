using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Platform-agnostic 3D point.
/// </summary>
public readonly record struct RenderPoint3D(double X, double Y, double Z);

/// <summary>
/// Axis-aligned bounding box in 3D space.
/// </summary>
public readonly record struct RenderBounds3D(double MinX, double MinY, double MinZ, double SizeX, double SizeY, double SizeZ);

/// <summary>
/// Configuration specification for 3D Cartesian axes rendering.
/// </summary>
public sealed record MxMyN3DAxesSpec(
    double AxisLength,
    double BaseDiameter,
    double LabelOffset,
    double GridSize,
    double MinorGridDistance,
    double MajorGridDistance);

/// <summary>
/// 3D sphere visual data representing a load case in the interaction domain.
/// </summary>
public sealed record LoadCaseSphereVisual(
    System.Guid Id,
    string Name,
    RenderPoint3D Position,
    double N_kN,
    double Mx_kNm,
    double My_kNm,
    double Ratio,
    UtilizationStatus Status);

/// <summary>
/// 3D sphere visual data representing an SLS check context in the interaction domain.
/// </summary>
public sealed record SlsContextSphereVisual(
    System.Guid Id,
    string Name,
    RenderPoint3D Position,
    double N_kN,
    double Mx_kNm,
    double My_kNm,
    string LimitStateName);
