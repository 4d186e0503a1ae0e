/*
 * Fixed material values for the C45/55 class, the highest of the fixed classes here, supplied as
 * one shared instance.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC4555 : IConcreteQuality
{
    private ConcreteC4555(){}

    private static readonly Lazy<ConcreteC4555> lazy = new(() => new ConcreteC4555());

    public static ConcreteC4555 Instance => lazy.Value;

    [DataMember]
    public string Name { get; } = "C45/55";

    public Pressure fck { get; } = 45.Megapascals();
    public Pressure fcm { get; } = 53.Megapascals();
    public Pressure fctm { get; } = 3.8.Megapascals();
    public Pressure fctk005 { get; } = 2.7.Megapascals();
    public Pressure Ecm { get; } = 36.Gigapascals();
    /// <summary>
    /// eps_cu is 0.0035 in every fixed class in these files, so it does not change with strength.
    /// </summary>
    public double eps_cu { get; } = 0.0035;
}
