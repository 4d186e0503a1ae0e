using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

/// <summary>
/// Fixed data for K45 under the older code named in Name, shared as one lazily created instance.
/// fcm = fck + 8 MPa and fctm = fctk / 0.7, as for K20.
/// </summary>
[DataContract]
public sealed class ConcreteK45Bbk94 : IConcreteQuality
{
    private ConcreteK45Bbk94() { }

    private static readonly Lazy<ConcreteK45Bbk94> lazy = new(() => new ConcreteK45Bbk94());

    public static ConcreteK45Bbk94 Instance => lazy.Value;

    /// <summary>
    /// Only Name is serialized, so the values below always come from this code.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K45 (BBK 94)";

    public Pressure fck { get; } = 29.0.Megapascals();
    public Pressure fcm { get; } = (29.0 + 8).Megapascals();
    public Pressure fctm { get; } = (2.05 / 0.7).Megapascals();
    public Pressure fctk005 { get; } = (2.05).Megapascals();
    public Pressure Ecm { get; } = 34.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
