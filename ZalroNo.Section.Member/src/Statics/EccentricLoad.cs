using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// A gravity load whose resultant passes beside the beam's own centreline, so that it torques
/// the beam as it sags. A load on a ledge also carries its eccentricity as an <see cref="Arm"/>.
/// </summary>
public sealed record EccentricLoad(BeamLoad Load, double Eccentricity_m = 0)
{
    /// <summary>
    /// The metres are multiplied by direction, while the expression is negated for anything but 1.
    /// The two agree only for +1 and -1, and a negative result is read as the left ledge.
    /// </summary>
    internal static EccentricLoad OnLedge(
        BeamLoad load, CalcValue<UnitsNet.Length> arm, int direction
    ) => new(load, direction * arm.Value.Meters)
    {
        Arm = direction == 1 ? arm.Expr : -arm.Expr,
    };

    /// <summary>How far the load's line lies sideways of the beam's centreline, m.</summary>
    public double Eccentricity_m { get; init; } = Eccentricity_m;

    /// <summary>
    /// The eccentricity as a symbolic expression for a load on a ledge, otherwise <c>null</c>.
    /// </summary>
    internal Expr? Arm { get; private init; }
}
