namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using UnitsNet;

/// <summary>
/// Reinforcement steel according to own specification
/// </summary>
[DataContract]
public sealed class ReinforcementCustom : IReinforcementQuality
{
    /// <summary>
    /// Returns a new instance, where any argument left unset keeps the current value of this
    /// object.
    /// </summary>
    public ReinforcementCustom UpdateWith(Optional<Pressure> fyk = default, Optional<Pressure> Es = default)
    {
        return new ReinforcementCustom(fyk.GetValue(this.fyk), Es.GetValue(this.Es));
    }

    /// <summary>
    /// The name is fixed for every custom steel, so instances differ only by fyk and Es.
    /// </summary>
    [DataMember] public string Name => "Custom";

    [DataMember] public Pressure fyk { get; }
    [DataMember] public Pressure Es { get; }

    /// <summary>
    /// The reinforcement ductility class is unknown because it is not defined in the standard code.
    /// </summary>
    public DuctilityClass? DuctilityClass => null;

    /// <summary>
    /// Shared default of fyk 500 MPa and Es 200 GPa, built through the private constructor.
    /// </summary>
    public static ReinforcementCustom Default { get; } = new();

    private ReinforcementCustom()
    {
        fyk = 500.Megapascals();
        Es = 200.Gigapascals();
    }

    public ReinforcementCustom(Pressure fyk, Pressure Es)
    {
        this.fyk = fyk;
        this.Es = Es;
    }
}
