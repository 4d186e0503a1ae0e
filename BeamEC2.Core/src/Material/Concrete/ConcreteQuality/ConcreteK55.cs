using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

/// <summary>
/// Fixed data for K55 under the older code named in Name, shared as one lazily created instance.
/// fcm = fck + 8 MPa and fctm = fctk / 0.7, as for K20.
/// </summary>
[DataContract]
public sealed class ConcreteK55 : IConcreteQuality
{
    private ConcreteK55() { }

    private static readonly Lazy<ConcreteK55> lazy = new(() => new ConcreteK55());

    public static ConcreteK55 Instance => lazy.Value;

    /// <summary>
    /// Only Name is serialized, so the values below always come from this code.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K55 (BBK 04)";

    public Pressure fck { get; } = 35.5.Megapascals();
    public Pressure fcm { get; } = (35.5 + 8).Megapascals();
    public Pressure fctm { get; } = (2.35 / 0.7).Megapascals();
    public Pressure fctk005 { get; } = (2.35).Megapascals();
    public Pressure Ecm { get; } = 35.5.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
