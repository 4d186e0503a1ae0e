using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The shear reinforcement provided around a cross-section: link area, spacing along the member, characteristic yield
/// strength and transverse spacing.
/// </summary>
public record ProvidedShearReinforcement(Area A_sw, Length Spacing, Pressure F_ywk, Length TransverseSpacing);
