using static ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.InterfaceRoughness;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// c and μ, NOT interchangeable: μ is friction, c is cohesion, on every row, so
// Smooth is c = 0.2, μ = 0.6 and Rough is c = 0.4, μ = 0.7.
public static class InterfaceRoughnessCoefficients
{
    /// <summary>
    /// No default arm, so an unlisted roughness throws SwitchExpressionException. Both c and μ rise
    /// from VerySmooth to Indented.
    /// </summary>
    public static InterfaceCoefficients Of(InterfaceRoughness roughness) => roughness switch
    {
        VerySmooth => new InterfaceCoefficients(c: 0.025, μ: 0.5),
        Smooth => new InterfaceCoefficients(c: 0.2, μ: 0.6),
        Rough => new InterfaceCoefficients(c: 0.4, μ: 0.7),
        Indented => new InterfaceCoefficients(c: 0.5, μ: 0.9),
    };
}
