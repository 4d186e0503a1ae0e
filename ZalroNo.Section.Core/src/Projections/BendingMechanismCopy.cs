namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// The sentence naming the failure mode a bending section's design result was resolved
/// at. Two surfaces read it, and both take this one builder so neither can drift: the
/// engineer's "Show BendingDesign" export, and the section report's Bending failure
/// mode chapter.
///
/// The modes are purpose-built (<see cref="BendingFailureMode"/>) precisely so that
/// these words cannot depend on a translator's casing. The name owns its own spelling;
/// nothing here reads it back.
/// </summary>
public static class BendingMechanismCopy
{
    /// <summary>
    /// The sentence naming what gave way. Null where the design's resolver returned no
    /// failure state — a section it could not convert, the same cases Reason explains.
    /// </summary>
    public static string? Sentence(BendingFailureMode? mode) =>
        mode is null ? null : mode switch
        {
            BendingFailureMode.OverReinforced => "The concrete crushes before the tension reinforcement yields.",
            BendingFailureMode.Balanced => "The tension reinforcement reaches yield just as the concrete crushes.",
            BendingFailureMode.Ductile => "The tension reinforcement yields before the concrete crushes.",
            BendingFailureMode.SteelStrainLimit => "The tension reinforcement reaches its strain limit before the concrete crushes.",
            BendingFailureMode.StrandAnchorage => "A strand reaches the stress its anchorage develops at this section before the concrete crushes.",
            // A future mode must be named here deliberately.
            _ => throw new System.InvalidOperationException(
                $"Unhandled bending failure mode '{mode.GetType().Name}'; add its sentence here."),
        };
}
