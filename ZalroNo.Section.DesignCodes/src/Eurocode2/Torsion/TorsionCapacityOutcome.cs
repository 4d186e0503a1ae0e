using System.Runtime.CompilerServices;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The hard outcome of a torsion design code, distinct from a check result: the verdict is either a complete
/// torsion calculation or the single failure that no refinement of the section can relieve.
/// </summary>
public abstract record TorsionCapacityOutcome
{
    /// <summary>
    /// Private, so a derived kind declared inside this record can chain to it while one declared
    /// elsewhere cannot. Match handles the two nested kinds, and any further kind without its own
    /// arm reaches the throwing arm.
    /// </summary>
    private TorsionCapacityOutcome()
    {
    }

    /// <summary>The section capacities of a complete torsion calculation.</summary>
    /// <param name="Capacity">The torsion capacities of the section.</param>
    public sealed record Stated(TorsionCapacityResult Capacity) : TorsionCapacityOutcome;

    /// <summary>
    /// The design axial stress sits at or above the concrete compressive strength, so the verdict cannot improve
    /// on any resubmission of this section.
    /// </summary>
    /// <param name="Sigma_cp">The design axial stress withholding the verdict.</param>
    /// <param name="F_cd">The concrete compressive strength the axial stress must fall below.</param>
    public sealed record AxialStressNotBelowFcd(Pressure Sigma_cp, Pressure F_cd) : TorsionCapacityOutcome;

    /// <summary>Dispatches exhaustively over the two kinds of outcome.</summary>
    public T Match<T>(Func<Stated, T> stated, Func<AxialStressNotBelowFcd, T> axialStressNotBelowFcd) =>
        this switch
        {
            Stated state => stated(state),
            AxialStressNotBelowFcd limit => axialStressNotBelowFcd(limit),
            _ => throw new SwitchExpressionException(this)
        };
}
