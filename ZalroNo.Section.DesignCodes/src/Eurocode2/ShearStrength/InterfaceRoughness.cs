namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>The roughness class of a concrete-to-concrete interface (EC2 6.2.5(2)), from the smoothest to the indented.</summary>
public enum InterfaceRoughness
{
    VerySmooth,
    Smooth,
    Rough,
    Indented
}
