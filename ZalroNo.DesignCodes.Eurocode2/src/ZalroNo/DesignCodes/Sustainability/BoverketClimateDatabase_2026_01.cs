/*
 * Looks up climate impact (GWP) values for reinforcing steel and structural concrete. Steel values
 * are chosen by quality. Concrete values come from one per-grade table that holds three columns,
 * and the lookup picks a column from it. The per-m3 figure is the per-kg figure scaled by the
 * fixed density. Strength classes listed without data give null instead of a number, while enum
 * values the switches do not cover throw ArgumentOutOfRangeException.
 */
using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.DesignCodes.Sustainability;

/// <summary>
/// Boverkets klimatdatabas, version 02.07.000, i kraft från 2026-01-20.
/// Ger GWP-värden (kg CO2-eq/kg) för armeringsstål och konstruktionsbetong.
/// </summary>
public static class BoverketClimateDatabase_2026_01
{
    /// <summary>Databasens versionsnummer.</summary>
    public const string Version = "02.07.000";

    /// <summary>Från-datum: 2026-01-20.</summary>
    public const string InForceSince = "2026-01-20";

    /// <summary>Datum då aktuella värden lästes från databasen.</summary>
    public const string RetrievedOn = "2026-06-12";

    /// <summary>
    /// Betongens densitet [kg/m3] (normalbetong, 2350 kg/m3). Används för att
    /// räkna om GWP per kg betong till GWP per m3 betong.
    /// </summary>
    public const double ConcreteDensityKgPerM3 = 2350;

    /// <summary>GWP för armeringsstål [kg CO2-eq/kg].</summary>
    public static double RebarCo2PerKg(BoverketSteelQuality quality) => quality switch
    {
        BoverketSteelQuality.Typical => 0.596,
        BoverketSteelQuality.Conservative => 0.745,
        _ => throw new ArgumentOutOfRangeException(nameof(quality), quality, null)
    };

    /// <summary>
    /// Returns the chosen column of the grade's tuple, in kg CO2-eq/kg. For example, C30_37 with
    /// Conservative gives 0.145. An undefined column throws before any grade is looked up. A grade
    /// whose tuple holds nulls returns null for every column, so callers must handle the missing
    /// value.
    /// </summary>
    public static double? TryConcreteCo2PerKg(ConcreteStrengthClass strengthClass, BoverketConcreteColumn column) => column switch
    {
        BoverketConcreteColumn.Typical => PerGrade(strengthClass).Typical,
        BoverketConcreteColumn.Conservative => PerGrade(strengthClass).Conservative,
        BoverketConcreteColumn.KlimatForbattrad => PerGrade(strengthClass).KlimatForbattrad,
        _ => throw new ArgumentOutOfRangeException(nameof(column), column, null)
    };

    /// <summary>
    /// The lifted nullable multiplication keeps null as null, so grades without data still return
    /// null here rather than zero. For example, C30_37 Typical gives 0.116 × 2350 = 272.6 kg
    /// CO2-eq/m3.
    /// </summary>
    public static double? TryConcreteCo2PerM3(ConcreteStrengthClass strengthClass, BoverketConcreteColumn column)
        => TryConcreteCo2PerKg(strengthClass, column) * ConcreteDensityKgPerM3;

    /// <summary>
    /// Each arm gives all three columns for one grade. C12_15, C16_20, C70_85, C80_95 and C90_105
    /// are listed with nulls, so they give "no value" rather than throwing. Only grades missing
    /// from this switch reach the throwing default.
    /// </summary>
    private static (double? Typical, double? Conservative, double? KlimatForbattrad) PerGrade(ConcreteStrengthClass c) => c switch
    {
        // Konstruktionsbetong, kg CO2-eq/kg.
        ConcreteStrengthClass.C20_25 => (Typical: 0.0977, Conservative: 0.122, KlimatForbattrad: 0.0730),
        ConcreteStrengthClass.C25_30 => (Typical: 0.103, Conservative: 0.129, KlimatForbattrad: 0.0770),
        ConcreteStrengthClass.C28_35 => (Typical: 0.109, Conservative: 0.136, KlimatForbattrad: 0.0819),
        ConcreteStrengthClass.C30_37 => (Typical: 0.116, Conservative: 0.145, KlimatForbattrad: 0.0867),
        ConcreteStrengthClass.C32_40 => (Typical: 0.118, Conservative: 0.148, KlimatForbattrad: 0.0886),
        ConcreteStrengthClass.C35_45 => (Typical: 0.130, Conservative: 0.163, KlimatForbattrad: 0.0978),
        ConcreteStrengthClass.C40_50 => (Typical: 0.140, Conservative: 0.175, KlimatForbattrad: 0.105),
        ConcreteStrengthClass.C45_55 => (Typical: 0.151, Conservative: 0.189, KlimatForbattrad: 0.114),
        ConcreteStrengthClass.C50_60 => (Typical: 0.163, Conservative: 0.204, KlimatForbattrad: 0.122),
        ConcreteStrengthClass.C55_67 => (Typical: 0.176, Conservative: 0.220, KlimatForbattrad: 0.132),
        ConcreteStrengthClass.C60_75 => (Typical: 0.184, Conservative: 0.230, KlimatForbattrad: 0.138),
        ConcreteStrengthClass.C12_15 => (Typical: null, Conservative: null, KlimatForbattrad: null),
        ConcreteStrengthClass.C16_20 => (Typical: null, Conservative: null, KlimatForbattrad: null),
        ConcreteStrengthClass.C70_85 => (Typical: null, Conservative: null, KlimatForbattrad: null),
        ConcreteStrengthClass.C80_95 => (Typical: null, Conservative: null, KlimatForbattrad: null),
        ConcreteStrengthClass.C90_105 => (Typical: null, Conservative: null, KlimatForbattrad: null),
        
        _ => throw new ArgumentOutOfRangeException(nameof(c), c, "Unhandled concrete strength class."),
    };
}
