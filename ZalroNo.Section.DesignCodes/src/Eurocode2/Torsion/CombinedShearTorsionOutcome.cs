namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The outcome of the combined shear and torsion interaction: the interaction result, or the torsion half's
/// refusal because σ_cp is not below f_cd.
/// </summary>
public abstract record CombinedShearTorsionOutcome
{
    /// <summary>Private, so the two nested kinds are the only outcomes.</summary>
    private CombinedShearTorsionOutcome()
    {
    }

    /// <summary>The interaction was worked.</summary>
    /// <param name="Result">The interaction result.</param>
    public sealed record Stated(CombinedShearTorsionResult Result) : CombinedShearTorsionOutcome;

    /// <summary>The torsion half refused the section.</summary>
    /// <param name="Refusal">The σ_cp at or above f_cd that refused it.</param>
    public sealed record TorsionRefused(TorsionCapacityOutcome.AxialStressNotBelowFcd Refusal) : CombinedShearTorsionOutcome;
}
