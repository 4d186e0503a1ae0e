namespace ZalroNo.Section.Core.Visualization;

/// <summary>Pure guards for the 3D viewport's camera maths, kept free of any UI type so the arithmetic is unit-testable
/// without a window.</summary>
public static class Viewport3DGuards
{
    /// <summary>True when a bounding box is finite on every axis and has a positive size on each.</summary>
    public static bool IsUsableBounds(
        double minX, double minY, double minZ,
        double sizeX, double sizeY, double sizeZ)
        => double.IsFinite(minX) && double.IsFinite(minY) && double.IsFinite(minZ)
           && double.IsFinite(sizeX) && double.IsFinite(sizeY) && double.IsFinite(sizeZ)
           && sizeX > 0 && sizeY > 0 && sizeZ > 0;
}
