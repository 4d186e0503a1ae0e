using ZalroNo.DesignCodes.Reinforcement;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The optimizer's ladder of reinforcement areas: a fixed set of areas from the floor
/// (two 8 mm bars) up to the 200 cm² ceiling, each rung about ×1.05 the one below.</summary>
/// <remarks>The step is adjusted so that the top rung is exactly the ceiling.</remarks>
public static class SteelAreaLadder
{
    /// <summary>No steel: the rung whose area is zero.</summary>
    public const int NoSteel = 0;

    /// <summary>The floor rung (two 8 mm bars).</summary>
    public const int LowestSteelRung = 1;

    /// <summary>The label-matching tolerance: "the design IS this rung" is
    /// <c>Area ≥ MatchFloor_mm2(rung)</c>.</summary>
    public const double MatchTolerance = 0.01;

    /// <summary>The ladder's ceiling in mm².</summary>
    public const double CeilingArea_mm2 = 20_000d;

    /// <summary>
    /// This only fixes the rung count. The actual multiplier is Step, which is adjusted so the top
    /// rung lands exactly on the ceiling.
    /// </summary>
    private const double NominalStep = 1.05d;  // the nominal per-rung area multiplier
    private const double SmallestBarDiameter_mm = 8d;
    /// <summary>
    /// Added to the log quotient so that an area sitting exactly on a rung's match floor does not
    /// floor to the rung below through rounding.
    /// </summary>
    private const double Tolerance = 1e-9;  // log-quotient rounding guard

    /// <summary>The floor rung's area in mm²: two bars of the smallest diameter.</summary>
    public static double FloorArea_mm2 { get; } =
        2 * ReinforcementBarCatalog.BarAreaMm2(SmallestBarDiameter_mm);

    /// <summary>The top rung: the number of nominal steps from the floor to the ceiling, rounded,
    /// plus one.</summary>
    public static int HighestRung { get; } = (int)Math.Round(
        Math.Log(CeilingArea_mm2 / FloorArea_mm2) / Math.Log(NominalStep)) + LowestSteelRung;

    /// <summary>The exact per-step multiplier <c>(Ceiling/Floor)^(1/(Highest-1))</c>, close to
    /// <c>NominalStep</c>, so that <c>Area(HighestRung)</c> is the ceiling.</summary>
    public static double Step { get; } =
        Math.Pow(CeilingArea_mm2 / FloorArea_mm2, 1d / (HighestRung - LowestSteelRung));

    /// <summary>Rung area in mm²: <c>FloorArea_mm2 · Step^(rung-1)</c> (<c>0</c> for
    /// <see cref="NoSteel"/>).</summary>
    public static double Area(int rung)
    {
        // Valid rungs run from NoSteel to HighestRung, inclusive at both ends.
        if (rung < NoSteel || rung > HighestRung)
            throw new ArgumentOutOfRangeException(
                nameof(rung), rung, $"The ladder runs {NoSteel}..{HighestRung}.");
        // For example, rung 1 gives FloorArea_mm2 · Step⁰ = FloorArea_mm2, and HighestRung gives
        // FloorArea_mm2 · (Ceiling/Floor) = 20 000 mm².
        return rung == NoSteel ? 0d : FloorArea_mm2 * Math.Pow(Step, rung - LowestSteelRung);
    }

    /// <summary>The label-matching floor for a rung: <c>Area(rung) · (1 − MatchTolerance)</c>.</summary>
    public static double MatchFloor_mm2(int rung) => Area(rung) * (1d - MatchTolerance);

    /// <summary>The highest rung an <paramref name="area_mm2"/> satisfies (≥
    /// <see cref="MatchFloor_mm2"/> for it), clamped to <see cref="HighestRung"/>; NaN or an
    /// area below the floor rung's match floor gives <see cref="NoSteel"/>.</summary>
    public static int RungSatisfiedBy(double area_mm2)
    {
        // NaN fails every comparison, so it needs its own check. Zero and negative areas also
        // return NoSteel here.
        if (double.IsNaN(area_mm2) || area_mm2 < MatchFloor_mm2(LowestSteelRung))
            return NoSteel;
        // This inverts MatchFloor_mm2: area ≥ Area(r)·(1 − MatchTolerance) holds exactly when area
        // / (1 − MatchTolerance) / Floor ≥ Step^(r−1). For example, an area equal to
        // MatchFloor_mm2(3) gives k ≈ 2, so rung 3.
        double k = Math.Log(area_mm2 / (1d - MatchTolerance) / FloorArea_mm2)
                   / Math.Log(Step) + Tolerance;
        // Clamped because an area above the ceiling would otherwise give a rung past HighestRung.
        return Math.Min(HighestRung, LowestSteelRung + (int)Math.Floor(k));
    }
}
