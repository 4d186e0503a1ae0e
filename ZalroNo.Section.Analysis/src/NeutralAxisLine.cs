using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A neutral axis, given by its angle and a point it passes through.
/// </summary>
internal readonly record struct NeutralAxisLine(Angle Theta, Point Point);
