using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Represents a triangle in a concrete section, defined by its three vertices in local section coordinates, along with
/// the material and strain state at stressing. This type is used internally for section integration and analysis, and
/// is not intended for public use.
/// </summary>
internal readonly record struct CastTriangle(Concrete Material, double X0, double Y0, double X1, double Y1, double X2,
                                             double Y2, StrainField StrainAtStressing);
