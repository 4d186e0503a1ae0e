/*
 * Material values for C32/40, with both tensile strengths and Ecm computed from fck or fcm, held
 * in one lazily created shared instance.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC3240 : IConcreteQuality
{
    private ConcreteC3240(){}

    private static readonly Lazy<ConcreteC3240> lazy = new(() => new ConcreteC3240());

    public static ConcreteC3240 Instance => lazy.Value;

    [DataMember]
    public string Name { get; } = "C32/40";

    public Pressure fck { get; } = 32.Megapascals();
    public Pressure fcm { get; } = 40.Megapascals();
    /// <summary>
    /// 0.3 × 32^(2/3) ≈ 0.3 × 10.08 ≈ 3.02 MPa.
    /// </summary>
    public Pressure fctm { get; } = (0.3 * Math.Pow(32, 2.0 / 3)).Megapascals();
    /// <summary>
    /// 0.21 × 10.08 ≈ 2.12 MPa, the same base as fctm with a smaller factor.
    /// </summary>
    public Pressure fctk005 { get; } = (0.21 * Math.Pow(32, 2.0 / 3)).Megapascals();
    /// <summary>
    /// 4.0 is fcm = 40 MPa divided by 10, so 22 × 4.0^0.3 ≈ 33.35 GPa.
    /// </summary>
    public Pressure Ecm { get; } = (22 * Math.Pow(4.0, 3.0 / 10)).Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
