using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// One load stage's complete design state: the axial force <see cref="N_kN"/>, the
/// <see cref="Moment"/>, the <see cref="Uncracked"/> chain, its <see cref="Crack"/> status
/// and the <see cref="Reported"/> record (plane, tendons, distribution, deformation).
/// </summary>
public sealed record StageState(
    int Stage,
    double N_kN,
    SustainedMoment Moment,
    ChainState Uncracked,
    CrackState Crack,
    ReportedState Reported)
{
    /// <summary>
    /// The total moment, kN·m, as carried by <see cref="Moment"/>.
    /// </summary>
    public double M_kNm => Moment.Total_kNm;

    /// <summary>
    /// Carries the crack of the following stage's state into this state. An uncracked branch
    /// leaves this state as it is. If this state is already cracked, it keeps its own crack
    /// and takes the branch's carried ratio; if it is uncracked, it becomes cracked in this
    /// stage with the branch's face and ratio, and its own chain marked with the branch's
    /// cracked concretes.
    /// </summary>
    /// <param name="branch">
    /// The state one stage further along.
    /// </param>
    /// <returns>This state with the branch's crack carried in.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="branch"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.ArgumentException">
    /// <paramref name="branch"/> is not exactly one stage further along.
    /// </exception>
    public StageState WithCrackOf(StageState branch)
    {
        ArgumentNullException.ThrowIfNull(branch);
        // Cracks move back exactly one stage at a time. For a state at stage 2, only a branch at
        // stage 3 is accepted; stage 2, 4 or 1 throws.
        if (branch.Stage != Stage + 1)
            throw new ArgumentException(
                $"A branch stage steps from the state it leaves: stage {branch.Stage} " +
                $"cannot carry its crack into stage {Stage}.",
                nameof(branch));
        // The result is a new record built with `with`, and this state is left unchanged. A newly
        // adopted crack takes this Stage as SetInStage, so a stage 3 crack carried into stage 2
        // reads SetInStage 2. An existing crack keeps its own stage, face and chain. The default
        // arms are reached only by a null Crack, because no other subtype can exist.
        return branch.Crack switch
        {
            // Branch not cracked: nothing to carry.
            CrackState.Uncracked => this,

            CrackState.Cracked cracked => Crack switch
            {
                // Already cracked: keep the own crack, take the branch's ratio.
                CrackState.Cracked own => this with
                {
                    Crack = own with { CarriedRatio = cracked.CarriedRatio },
                },

                // Not yet cracked: adopt the branch's face and ratio, marking the own
                // chain with the branch's cracked concretes.
                CrackState.Uncracked => this with
                {
                    Crack = new CrackState.Cracked(
                        Stage, cracked.Face, cracked.CarriedRatio,
                        Uncracked.CrackedIn(cracked.Chain.CrackedConcretes))
                },

                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(Crack),
            },

            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(branch.Crack),
        };
    }
}
