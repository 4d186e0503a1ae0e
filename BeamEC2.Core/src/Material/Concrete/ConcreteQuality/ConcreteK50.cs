using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

/// <summary>
/// Fixed data for K50 under the older code named in Name, shared as one lazily created instance.
/// fcm = fck + 8 MPa and fctm = fctk / 0.7, as for K20.
/// </summary>
[DataContract]
public sealed class ConcreteK50 : IConcreteQuality
{
    private ConcreteK50() { }

    private static readonly Lazy<ConcreteK50> lazy = new(() => new ConcreteK50());

    public static ConcreteK50 Instance => lazy.Value;

    /// <summary>
    /// Only Name is serialized, so the values below always come from this code.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K50 (BBK 04)";

    public Pressure fck { get; } = 32.0.Megapascals();
    public Pressure fcm { get; } = (32.0 + 8).Megapascals();
    public Pressure fctm { get; } = (2.20 / 0.7).Megapascals();
    public Pressure fctk005 { get; } = (2.20).Megapascals();
    public Pressure Ecm { get; } = 35.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
