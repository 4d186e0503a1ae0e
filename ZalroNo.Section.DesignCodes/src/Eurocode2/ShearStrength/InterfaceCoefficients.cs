namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// c and μ are DIFFERENT physical coefficients (c = cohesion, μ = FRICTION) for
// shear at the interface between concrete cast at different times.
public readonly record struct InterfaceCoefficients(double c, double μ);
