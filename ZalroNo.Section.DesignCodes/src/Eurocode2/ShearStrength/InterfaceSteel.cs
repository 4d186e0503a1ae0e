using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// The interface reinforcement is ONE of two shapes: none crosses the plane, or bars
// of area A_s at spacing s with design yield strength f_yd cross it at angle α.
public abstract record InterfaceSteel
{
    /// <summary>
    /// The private constructor lets only the nested None and Crossing derive, so callers match just
    /// these two cases.
    /// </summary>
    private InterfaceSteel() { }

    // No interface reinforcement crossing the plane.
    public sealed record None : InterfaceSteel
    {
        public static None Instance { get; } = new();
    }

    public sealed record Crossing(
        Area A_s,
        Length s,
        CalcValue<Pressure> f_yd,
        Angle α) : InterfaceSteel;
}
