using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

/// <summary>
/// Fixed data for K25 under the older code named in Name, shared as one lazily created instance.
/// fcm = fck + 8 MPa and fctm = fctk / 0.7, as for K20.
/// </summary>
[DataContract]
public sealed class ConcreteK25Bbk94 : IConcreteQuality
{
    private ConcreteK25Bbk94() { }

    private static readonly Lazy<ConcreteK25Bbk94> lazy = new(() => new ConcreteK25Bbk94());

    public static ConcreteK25Bbk94 Instance => lazy.Value;

    /// <summary>
    /// Only Name is serialized, so the values below always come from this code.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K25 (BBK 94)";

    public Pressure fck { get; } = 19.0.Megapascals();
    public Pressure fcm { get; } = (19.0 + 8).Megapascals();
    public Pressure fctm { get; } = (1.45 / 0.7).Megapascals();
    public Pressure fctk005 { get; } = (1.45).Megapascals();
    public Pressure Ecm { get; } = 30.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
