using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The named combinations the SLS stress code reads from a cracked run's recovered stresses, so the
/// code, the presenter and the conformance tests share one definition of each reading rather than
/// each re-deriving the same bound-testing and division.
/// </summary>
public static class SlsStressReadings
{
    /// <summary>
    /// The extreme concrete compression stress a cracked run recovers, when the run carries a
    /// concrete stress field at all and that field shows a compression; absent when it shows none
    /// (every concrete fibre in tension, or no field).
    /// </summary>
    public static UnitsNet.Pressure? ConcreteCompression(StressAnalysisResult result)
    {
        // MinStress is the field's lowest stress; a non-negative value means no compression was recovered.
        var minimum = result.ConcreteStressField.MinStress;
        // Only a strictly negative minimum counts as compression, so a zero minimum returns null.
        // A null minimum also fails the pattern and returns null.
        return minimum is { Megapascals: < 0 } ? minimum : null;
    }

    /// <summary>
    /// The most tensile reinforcement stress a cracked run recovers across its bars, absent when the
    /// run carries no bar in tension -- a cracked run under pure compression.
    /// </summary>
    public static UnitsNet.Pressure? SteelStress(StressAnalysisResult result)
        => MostTensileBar(result)?.Stress;

    /// <summary>The bar a cracked run recovers carrying its most tensile stress, absent when no bar is in tension.</summary>
    public static ReinforcementStress? MostTensileBar(StressAnalysisResult result)
    {
        ReinforcementStresses? steel = result.LumpedReinforcementStresses;
        // This pattern rejects both a null collection and an empty one, so GetMaxStress only ever
        // sees at least one bar.
        if (steel is not { Count: > 0 })
            return null;
        var most = steel.GetMaxStress();
        // Only a strictly positive stress is tension. A maximum of zero or below gives null, as
        // under pure compression.
        return most is { Stress.Megapascals: > 0 } ? most : null;
    }
}
