namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;

using UnitsNet;

/// <summary>
/// Reinforcement steel according to NS3473 5ed.
/// </summary>
[DataContract]
public sealed class ReinforcementKs40 : IReinforcementQuality
{
    /// <summary>
    /// Single shared instance, created lazily; the constructor is private, so this is the only way
    /// to get one.
    /// </summary>
    public static ReinforcementKs40 Instance => lazy.Value;

    private ReinforcementKs40(){}

    [DataMember]
    public string Name => "Ks40";

    [DataMember]
    public Pressure fyk => 400.Megapascals();

    [DataMember]
    public Pressure Es => 200.Gigapascals();

    /// <summary>
    /// The reinforcement ductility class is unknown because it is not defined in the standard code.
    /// </summary>
    public DuctilityClass? DuctilityClass => null;

    private static readonly Lazy<ReinforcementKs40> lazy = new(() => new ReinforcementKs40());
}
