using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>
/// Maps a material point to its pressure-denominated stress within a stress field.
/// </summary>
/// <param name="location">The integration point to evaluate. Units: Length (X, Y).</param>
/// <param name="material">The material at the point.</param>
/// <returns>The stress at the point. Units: Pressure</returns>
public delegate Pressure StressFieldRule(Point location, IMaterial material);
