namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;

using UnitsNet;

/// <summary>
/// Reinforcement steel according to NS3473 5ed.
/// </summary>
[DataContract]
public sealed class ReinforcementKs60 : IReinforcementQuality
{
    /// <summary>
    /// Single shared instance, created lazily; the constructor is private, so this is the only way
    /// to get one.
    /// </summary>
    public static ReinforcementKs60 Instance => lazy.Value;

    private ReinforcementKs60(){}

    [DataMember]
    public string Name => "Ks60";

    [DataMember]
    public Pressure fyk => 600.Megapascals();

    [DataMember]
    public Pressure Es => 200.Gigapascals();

    /// <summary>
    /// The reinforcement ductility class is unknown because it is not defined in the standard code.
    /// </summary>
    public DuctilityClass? DuctilityClass => null;

    private static readonly Lazy<ReinforcementKs60> lazy = new(() => new ReinforcementKs60());
}
