using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The stress at a single reinforcement location. The record exposes the location, the
/// stress, and the optional <see cref="SourceGeometry"/> reference for the geometry the stress
/// originated on.
/// </summary>
/// <param name="Location">The location of the reinforcement.</param>
/// <param name="Stress">The axial stress.</param>
/// <param name="SourceGeometry">The originating geometry; <c>null</c> when there is none.</param>
public record ReinforcementStress(
	Point Location,
	Pressure Stress,
	CPGeom? SourceGeometry = null);
