/*
 * Cement classes, and concrete strength classes declared in ascending order from C12_15 to
 * C90_105.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Materials;

public enum CementClass
{
    Slow,
    Normal,
    Rapid
}

public enum ConcreteStrengthClass
{
    C12_15,
    C16_20,
    C20_25,
    C25_30,
    C28_35,
    C30_37,
    C32_40,
    C35_45,
    C40_50,
    C45_55,
    C50_60,
    C55_67,
    C60_75,
    C70_85,
    C80_95,
    C90_105
}
