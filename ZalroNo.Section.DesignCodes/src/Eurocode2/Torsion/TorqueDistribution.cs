namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>How the design torsional moment reaches each sub-section.</summary>
public abstract record TorqueDistribution
{
    /// <summary>
    /// The private constructor limits subclasses to the three nested cases, so every distribution
    /// is one of them.
    /// </summary>
    private TorqueDistribution() { }

    /// <summary>Equation (6.29): shared by torsional stiffness.</summary>
    public sealed record ByStiffness : TorqueDistribution;

    /// <summary>Sharing by stiffness refused for the cage; <see cref="Refusal"/> gives the reason,
    /// printed where the share fraction would have been.</summary>
    public sealed record ByStiffnessCageRefused(CageRefusal Refusal) : TorqueDistribution;

    /// <summary>The whole moment onto <see cref="SubSectionIndex"/>.</summary>
    public sealed record WholeOn(int SubSectionIndex) : TorqueDistribution;
}
