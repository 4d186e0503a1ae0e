using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

/// <summary>
/// Fixed data for K35 under the older code named in Name, shared as one lazily created instance.
/// fcm = fck + 8 MPa and fctm = fctk / 0.7, as for K20.
/// </summary>
[DataContract]
public sealed class ConcreteK35 : IConcreteQuality
{
    private ConcreteK35() { }

    private static readonly Lazy<ConcreteK35> lazy = new(() => new ConcreteK35());

    public static ConcreteK35 Instance => lazy.Value;

    /// <summary>
    /// Only Name is serialized, so the values below always come from this code.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K35 (BBK 04)";

    public Pressure fck { get; } = 24.0.Megapascals();
    public Pressure fcm { get; } = (24.0 + 8).Megapascals();
    public Pressure fctm { get; } = (1.75 / 0.7).Megapascals();
    public Pressure fctk005 { get; } = (1.75).Megapascals();
    public Pressure Ecm { get; } = 32.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
