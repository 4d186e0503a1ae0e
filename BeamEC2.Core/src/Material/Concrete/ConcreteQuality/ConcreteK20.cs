/*
 * Fixed material values for the class named K20, supplied as one shared instance through the same
 * lazy pattern as the C classes.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteK20 : IConcreteQuality
{
    private ConcreteK20() { }

    private static readonly Lazy<ConcreteK20> lazy = new(() => new ConcreteK20());

    public static ConcreteK20 Instance => lazy.Value;

    /// <summary>
    /// Unlike the other names, this one adds a suffix after the class label.
    /// </summary>
    [DataMember]
    public string Name { get; } = "K20 (BBK 04)";

    public Pressure fck { get; } = 15.5.Megapascals();
    public Pressure fcm { get; } = 23.5.Megapascals();
    /// <summary>
    /// fctm and fctk005 are literal values here and are not computed from fck.
    /// </summary>
    public Pressure fctm { get; } = (1.7857142857142858).Megapascals();
    public Pressure fctk005 { get; } = (1.25).Megapascals();
    public Pressure Ecm { get; } = 29.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
