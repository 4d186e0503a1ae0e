/*
 * Fixed material values for the C20/25 strength class, shared through one lazily created instance;
 * only Name is a data member, so a data contract serializer writes the name and not the numbers.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC2025 : IConcreteQuality
{
    private ConcreteC2025() { }

    /// <summary>
    /// The object is built on the first read of Instance, and the private constructor keeps it the
    /// only one.
    /// </summary>
    private static readonly Lazy<ConcreteC2025> lazy = new(() => new ConcreteC2025());

    public static ConcreteC2025 Instance => lazy.Value;

    [DataMember]
    public string Name { get; } = "C20/25";

    public Pressure fck { get; } = 20.Megapascals();
    public Pressure fcm { get; } = 28.Megapascals();
    public Pressure fctm { get; } = 2.2.Megapascals();
    public Pressure fctk005 { get; } = 1.5.Megapascals();
    public Pressure Ecm { get; } = 30.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
