/*
 * Fixed material values for the C40/50 class, supplied as one shared instance whose numbers are
 * literal constants.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC4050 : IConcreteQuality
{
    private ConcreteC4050(){}

    private static readonly Lazy<ConcreteC4050> lazy = new(() => new ConcreteC4050());

    public static ConcreteC4050 Instance => lazy.Value;

    [DataMember]
    public string Name { get; } = "C40/50";

    /// <summary>
    /// Strengths are in MPa and Ecm is in GPa; eps_cu is a plain strain ratio with no unit.
    /// </summary>
    public Pressure fck { get; } = 40.Megapascals();
    public Pressure fcm { get; } = 48.Megapascals();
    public Pressure fctm { get; } = 3.5.Megapascals();
    public Pressure fctk005 { get; } = 2.5.Megapascals();
    public Pressure Ecm { get; } = 35.Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
