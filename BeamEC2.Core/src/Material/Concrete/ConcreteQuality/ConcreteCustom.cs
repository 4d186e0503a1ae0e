/*
 * User-defined concrete values held in an immutable object. The public constructor stores the six
 * values as given, Default supplies a starting object, and UpdateWith produces changed copies.
 * Unlike the fixed classes, every value is a data member, so serialization carries the numbers,
 * while Name always stays "Custom".
 */
using System.Runtime.Serialization;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ConcreteQuality;

[DataContract]
public sealed class ConcreteCustom : IConcreteQuality
{
    /// <summary>
    /// Uses the same numbers as the C20/25 class and can only be reached through Default.
    /// </summary>
    private ConcreteCustom()
    {
        fck = 20.Megapascals();
        fcm = 28.Megapascals();
        fctm = 2.2.Megapascals();
        fctk005 = 1.5.Megapascals();
        Ecm = 30.Gigapascals();
        eps_cu = 0.0035;
    }

    public ConcreteCustom(Pressure fck, Pressure fcm, Pressure fctm, Pressure fctk005, Pressure Ecm, double eps_cu)
    {
        this.fck = fck;
        this.fcm = fcm;
        this.fctm = fctm;
        this.fctk005 = fctk005;
        this.Ecm = Ecm;
        this.eps_cu = eps_cu;
    }

    public static ConcreteCustom Default { get; } = new ();
        
    [DataMember]
    public string Name { get; } = "Custom";

    [DataMember] public Pressure fck { get; }
    [DataMember] public Pressure fcm { get; }
    [DataMember] public Pressure fctm { get; }
    [DataMember] public Pressure fctk005 { get; }
    [DataMember] public Pressure Ecm { get; }
    [DataMember] public double eps_cu { get; }

    /// <summary>
    /// Each Optional's GetValue receives the current property value as its fallback, and a new
    /// object is built from the six results, leaving this one unchanged; e.g.
    /// Default.UpdateWith(fck: 25.Megapascals()) passes Default's other five values as fallbacks.
    /// </summary>
    public ConcreteCustom UpdateWith(
        Optional<Pressure> fck = default,
        Optional<Pressure> fcm = default,
        Optional<Pressure> fctm = default,
        Optional<Pressure> fctk005 = default,
        Optional<Pressure> Ecm = default,
        Optional<double> eps_cu = default)
    {
        return new  ConcreteCustom(
                fck.GetValue(this.fck),
            fcm.GetValue(this.fcm),
            fctm.GetValue(this.fctm),
            fctk005.GetValue(this.fctk005),
            Ecm.GetValue(this.Ecm),
            eps_cu.GetValue(this.eps_cu)
            );
    }
}
