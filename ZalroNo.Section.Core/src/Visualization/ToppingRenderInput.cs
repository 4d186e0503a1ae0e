namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// A structural topping band over the section, with its mesh when it has one (mm).
/// </summary>
public sealed record ToppingRenderInput(double Thickness, ToppingMeshRenderLayer? Mesh);

/// <summary>
/// The topping's mesh: bar diameter, spacing, and the bar centres' depth below the topping's top face (mm).
/// </summary>
public sealed record ToppingMeshRenderLayer(double Diameter, double Spacing, double CentreBelowTop);
