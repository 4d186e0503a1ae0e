/*
 * Material values for C28/35, where fctm, fctk005 and Ecm are computed by formula instead of typed
 * in, held in one shared, lazily built instance.
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteC2835 : IConcreteQuality
{
    private ConcreteC2835(){}
    
    private static readonly Lazy<ConcreteC2835> lazy = new(() => new ConcreteC2835());

    public static ConcreteC2835 Instance => lazy.Value;
    
    [DataMember]
    public string Name { get; } = "C28/35";

    public Pressure fck { get; } = 28.Megapascals();
    public Pressure fcm { get; } = 36.Megapascals();
    /// <summary>
    /// 0.3 × 28^(2/3) ≈ 0.3 × 9.22 ≈ 2.77 MPa, evaluated once when the instance is built.
    /// </summary>
    public Pressure fctm { get; } = (0.3 * Math.Pow(28, 2.0 / 3)).Megapascals();
    /// <summary>
    /// Same base as fctm with factor 0.21: 0.21 × 9.22 ≈ 1.94 MPa.
    /// </summary>
    public Pressure fctk005 { get; } = (0.21 * Math.Pow(28, 2.0 / 3)).Megapascals();
    /// <summary>
    /// 3.6 is fcm = 36 MPa divided by 10, so 22 × 3.6^0.3 ≈ 32.3 GPa.
    /// </summary>
    public Pressure Ecm { get; } = (22 * Math.Pow(3.6, 3.0 / 10)).Gigapascals();
    public double eps_cu { get; } = 0.0035;
}
