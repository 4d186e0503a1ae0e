namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>One outlined fibre of a polygon's cross-section, in the shear sense's rotated frame: its level and its across coordinate, both in mm.</summary>
public readonly record struct ShearBandFibre(double LevelMm, double AcrossMm);
