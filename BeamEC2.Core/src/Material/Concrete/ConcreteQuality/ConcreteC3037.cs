/*
 * Fixed material values for the C30/37 class, published as one shared instance that is created on
 * first use and never changes.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC3037 : IConcreteQuality
{
    private ConcreteC3037(){}

    private static readonly Lazy<ConcreteC3037> lazy = new(() => new ConcreteC3037());

    public static ConcreteC3037 Instance => lazy.Value;

    /// <summary>
    /// Name is the only member marked for serialization; the strength values stay constant for this
    /// class.
    /// </summary>
    [DataMember]
    public string Name { get; } = "C30/37";

    public Pressure fck { get; } = 30.Megapascals();
    public Pressure fcm { get; } = 38.Megapascals();
    public Pressure fctm { get; } = 2.9.Megapascals();
    public Pressure fctk005 { get; } = 2.0.Megapascals();
    public Pressure Ecm { get; } = 33.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
