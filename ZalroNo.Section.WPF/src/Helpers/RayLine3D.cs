/*
 * Immutable value holding three world points: Start, Near and Far.
 */
using System.Windows.Media.Media3D;

namespace ZalroNo.Section.WPF.Helpers;

public readonly record struct RayLine3D(
    Point3D Start,
    Point3D Near,
    Point3D Far);
