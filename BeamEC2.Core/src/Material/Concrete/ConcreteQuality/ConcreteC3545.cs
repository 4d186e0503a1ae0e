/*
 * Fixed material values for the C35/45 class, reached only through Instance because the
 * constructor is private and the object is built once.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC3545 : IConcreteQuality
{
    private ConcreteC3545(){}

    /// <summary>
    /// Creation waits for the first read of Instance, so the property values are not built until
    /// needed.
    /// </summary>
    private static readonly Lazy<ConcreteC3545> lazy = new(() => new ConcreteC3545());

    public static ConcreteC3545 Instance => lazy.Value;

    [DataMember]
    public string Name { get; } = "C35/45";

    public Pressure fck { get; } = 35.Megapascals();
    public Pressure fcm { get; } = 43.Megapascals();
    public Pressure fctm { get; } = 3.2.Megapascals();
    public Pressure fctk005 { get; } = 2.2.Megapascals();
    public Pressure Ecm { get; } = 34.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
