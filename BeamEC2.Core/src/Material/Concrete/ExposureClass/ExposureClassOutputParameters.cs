namespace BeamEC2.Core.Material.Concrete.ExposureClass;

using UnitsNet;

/// <summary>
/// Bundles the crack safety factor, the optional maximum crack width and the minimum cover.
/// </summary>
public readonly record struct ExposureClassOutputParameters(double CrackSafetyFactor, Length? MaximumCrackWidth, Length MinimumCover);
