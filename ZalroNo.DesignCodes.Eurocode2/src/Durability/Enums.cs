/*
 * Enumerations that name the durability inputs: exposure, freeze-thaw and governing classes, life
 * and structural classes, steel type, corrosion sensitivity, PC klinker bands and drying-exposure
 * modes.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public enum ExposureClass
{
    X0,
    XC1,
    XC2,
    XC3,
    XC4,
    XD1,
    XD2,
    XD3,
    XS1,
    XS2,
    XS3
}

public enum FreezeThawClass
{
    XF1,
    XF2,
    XF3,
    XF4
}

public enum GoverningClass
{
    Primary,
    FreezeThaw,
    Equal
}

public enum LifeClass { L20, L50, L100 }

public enum StructuralClass { S1, S2, S3, S4, S5, S6 }

public enum SteelType { Reinforcing, Prestressing }

public enum CorrosionSensitivity { NonSensitive, Sensitive }

public enum PCKlinker { AtLeast80, LessThan80 }

public enum DryingExposureMode
{
    AllSidesExposed,
    BySides,
    Manual
}
