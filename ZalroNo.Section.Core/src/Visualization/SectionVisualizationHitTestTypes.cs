namespace ZalroNo.Section.Core.Visualization;

/// <summary>Geometry of a headers circle: the reference it maps to plus its model-space hit region.</summary>
public readonly record struct BarHitRegion(Guid Id, double X, double Y, double Diameter);

/// <summary>Model-space geometry of a headers circle.</summary>
public readonly record struct PositionedCircle(Guid Id, double Left, double Top, double Diameter);
