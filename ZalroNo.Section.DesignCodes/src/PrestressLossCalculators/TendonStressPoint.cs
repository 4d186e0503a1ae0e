namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

using UnitsNet;

/// <summary>One tendon's share of the centroidal-axis stress field — the inputs to
/// <see cref="LossConcreteStressCalculator.ConcreteStressAtLevel"/>.</summary>
public readonly record struct TendonStressPoint(Area Area, Length X, Length Y, Pressure Stress);
