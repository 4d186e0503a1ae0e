namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>The direction of a shear force: Vy acts along the section's y axis, Vx along its x axis.</summary>
public enum ShearAxis
{
    Vy,
    Vx
}
