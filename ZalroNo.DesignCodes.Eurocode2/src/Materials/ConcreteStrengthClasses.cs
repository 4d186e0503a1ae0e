/*
 * Extension methods that turn each concrete strength class into a display label and a
 * characteristic cylinder strength in MPa, using two parallel switches over the same sixteen enum
 * members. Neither method keeps state, and they can be called in any order. A value outside the
 * listed members, such as an integer cast to the enum, makes either method throw
 * ArgumentOutOfRangeException.
 */
using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.DesignCodes.Eurocode2.Materials;

public static partial class ConcreteStrengthClasses
{
    /// <summary>
    /// The label is the member name with its underscore shown as a slash; for example, C30_37 gives
    /// "C30/37". Its first number equals what FckCylinderMpa returns, 30 in this case, so a new
    /// class must be added to both switches.
    /// </summary>
    public static string Name(this ConcreteStrengthClass c) => c switch
    {
        ConcreteStrengthClass.C12_15 => "C12/15",
        ConcreteStrengthClass.C16_20 => "C16/20",
        ConcreteStrengthClass.C20_25 => "C20/25",
        ConcreteStrengthClass.C25_30 => "C25/30",
        ConcreteStrengthClass.C28_35 => "C28/35",
        ConcreteStrengthClass.C30_37 => "C30/37",
        ConcreteStrengthClass.C32_40 => "C32/40",
        ConcreteStrengthClass.C35_45 => "C35/45",
        ConcreteStrengthClass.C40_50 => "C40/50",
        ConcreteStrengthClass.C45_55 => "C45/55",
        ConcreteStrengthClass.C50_60 => "C50/60",
        ConcreteStrengthClass.C55_67 => "C55/67",
        ConcreteStrengthClass.C60_75 => "C60/75",
        ConcreteStrengthClass.C70_85 => "C70/85",
        ConcreteStrengthClass.C80_95 => "C80/95",
        ConcreteStrengthClass.C90_105 => "C90/105",
        _ => throw new ArgumentOutOfRangeException(nameof(c), c, "Unhandled concrete strength class.")
    };

    // Characteristic cylinder strength f_ck in MPa.
    public static int FckCylinderMpa(this ConcreteStrengthClass c) => c switch
    {
        ConcreteStrengthClass.C12_15 => 12,
        ConcreteStrengthClass.C16_20 => 16,
        ConcreteStrengthClass.C20_25 => 20,
        ConcreteStrengthClass.C25_30 => 25,
        ConcreteStrengthClass.C28_35 => 28,
        ConcreteStrengthClass.C30_37 => 30,
        ConcreteStrengthClass.C32_40 => 32,
        ConcreteStrengthClass.C35_45 => 35,
        ConcreteStrengthClass.C40_50 => 40,
        ConcreteStrengthClass.C45_55 => 45,
        ConcreteStrengthClass.C50_60 => 50,
        ConcreteStrengthClass.C55_67 => 55,
        ConcreteStrengthClass.C60_75 => 60,
        ConcreteStrengthClass.C70_85 => 70,
        ConcreteStrengthClass.C80_95 => 80,
        ConcreteStrengthClass.C90_105 => 90,
        _ => throw new ArgumentOutOfRangeException(nameof(c), c, "Unhandled concrete strength class.")
    };
}
