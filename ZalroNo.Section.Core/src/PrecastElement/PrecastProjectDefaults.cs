using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The values a new Precast Element project starts from.
/// </summary>
public static class PrecastProjectDefaults
{
    /// <summary>
    /// Relative humidity of the casting hall and the stock yard, as a
    /// fraction: seventy percent.
    /// </summary>
    public const double CastingHallAndStockYardHumidity = 0.7;

    /// <summary>
    /// Relative humidity of the heated building, as a fraction: fifty percent.
    /// </summary>
    public const double HeatedBuildingHumidity = 0.5;

    /// <summary>The C30/37 bearing beam the final bearings name.</summary>
    public const string BearingBeamGrade = "C30/37";

    /// <summary>
    /// The mortar the bearings are bedded on, its strength in megapascals.
    /// </summary>
    public const double BearingMortarStrength_MPa = 10;

    /// <summary>The bearings' supporting beam: cast in place, and reinforced.</summary>
    private static PrecastBearing BeddedOnACastInSituBeam()
    {
        // Each call builds a new bearing, so Left and Right are two separate instances with equal
        // values rather than one shared object. FinalBearings and RelativeHumidity are built once,
        // when the class initializes, and every read returns that same object. FreeEdges and
        // DesignCode are read afresh on each access.
        return new PrecastBearing
        {
            Material = new PrecastSupportMaterial.Concrete(
                StandardMaterials.Concrete.Named(BearingBeamGrade),
                SupportReinforcement.Reinforced,
                SupportCasting.CastInSitu),
            Bedding = new PrecastBedding.Bedded(BearingMortarStrength_MPa),
            Fill = new PrecastCoreFill.None(),
        };
    }

    /// <summary>The final bearings a new project starts from: both ends the same beam, bedded on the same mortar, voids left open.</summary>
    public static PrecastFinalBearings FinalBearings { get; } = new()
    {
        Left = BeddedOnACastInSituBeam(),
        Right = BeddedOnACastInSituBeam(),
    };

    /// <summary>The free edges a new project starts from: none.</summary>
    public static PrecastFreeEdges FreeEdges => PrecastFreeEdges.None;

    /// <summary>The design basis the schedule is run to.</summary>
    public static DesignCodeState DesignCode => PrecastDesignBasis.NewProject;

    /// <summary>The humidity each stage starts at.</summary>
    public static StageHumidity RelativeHumidity { get; } = StageHumidity.NotEntered
        .With(Stage.Transfer, CastingHallAndStockYardHumidity)
        .With(Stage.Storage, CastingHallAndStockYardHumidity)
        .With(Stage.FinalShort, HeatedBuildingHumidity)
        .With(Stage.FinalShort, HeatedBuildingHumidity)
        .With(Stage.FinalLong, HeatedBuildingHumidity);

    /// <summary>The cement class a new project starts from: rapid hardening.</summary>
    public static CementClass RapidHardeningCement { get; } = CementClass.Rapid;
}
