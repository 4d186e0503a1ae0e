using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The two first moments of area of the concrete section.
/// </summary>
/// <param name="Mx">The first moment of area about the x axis.</param>
/// <param name="My">The first moment of area about the y axis.</param>
public sealed record SectionMoments(Torque Mx, Torque My)
{
    /// <summary>
    /// The moment of area <b>along</b> <paramref name="axis"/>.
    /// </summary>
    /// <param name="axis">The axis the shear acts along.</param>
    /// <returns><see cref="Mx"/> for <see cref="ShearAxis.Vy"/>; <see cref="My"/> for <see cref="ShearAxis.Vx"/>.</returns>
    public Torque Along(ShearAxis axis) => axis switch
    {
        ShearAxis.Vy => Mx,
        ShearAxis.Vx => My
    };

    /// <summary>
    /// The moment of area <b>across</b> <paramref name="axis"/>.
    /// </summary>
    /// <param name="axis">The axis the shear acts along.</param>
    /// <returns><see cref="My"/> for <see cref="ShearAxis.Vy"/>; <see cref="Mx"/> for <see cref="ShearAxis.Vx"/>.</returns>
    public Torque Across(ShearAxis axis) => axis switch
    {
        ShearAxis.Vy => My,
        ShearAxis.Vx => Mx
    };
}
