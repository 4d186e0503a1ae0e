/*
 * Provides the K500C-T reinforcement steel as a single lazily created instance with fixed values:
 * fyk 500 MPa, Es 200 GPa and ductility class C.
 */
using static BeamEC2.Core.Material.Concrete.ReinforcementQuality.DuctilityClass;

namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using UnitsNet;

/// <summary>
/// Reinforcement steel according to EN1992-1-1:2004
/// </summary>
[DataContract]
public sealed class ReinforcementK500CT : IReinforcementQuality
{
    public static ReinforcementK500CT Instance => lazy.Value;

    [DataMember] public string Name { get; } = "K500C-T";

    [DataMember] public Pressure fyk { get; } = 500.Megapascals();

    [DataMember] public Pressure Es { get; } = 200.Gigapascals();

    private ReinforcementK500CT(){}

    /// <summary>
    /// C comes from the static import of DuctilityClass at the top of the file.
    /// </summary>
    public DuctilityClass? DuctilityClass => C;
        
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode creates the instance once, on first access to Instance,
    /// even when several threads ask at the same time.
    /// </summary>
    private static readonly Lazy<ReinforcementK500CT> lazy = new(() => new ReinforcementK500CT());
}
