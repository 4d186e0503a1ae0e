/*
 * Fixed material values for the C25/30 class, exposed as a single shared instance whose properties
 * are set once and never change.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC2530 : IConcreteQuality
{
    private ConcreteC2530(){}
    
    /// <summary>
    /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first reads of Instance still create
    /// just one object.
    /// </summary>
    private static readonly Lazy<ConcreteC2530> lazy = new(() => new ConcreteC2530());

    public static ConcreteC2530 Instance => lazy.Value;
    
    [DataMember]
    public string Name { get; } = "C25/30";
    
    public Pressure fck { get; } = 25.Megapascals();
    public Pressure fcm { get; } = 33.Megapascals();
    public Pressure fctm { get; } = 2.6.Megapascals();
    public Pressure fctk005 { get; } = 1.8.Megapascals();
    public Pressure Ecm { get; } = 31.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
