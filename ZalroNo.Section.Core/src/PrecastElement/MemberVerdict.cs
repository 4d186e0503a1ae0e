using System;
using System.Collections.Immutable;

using ZalroNo.Section.Core.MemberEngine;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// What one member's run _produced_.
/// </summary>
/// <remarks>
/// A single run that has agreed to proceed carries seven independent
/// gates: humidity, cement class, free edges, initial stress, and the
/// three that waited for a result or a memory — strength at transfer,
/// concrete grade, and strand pattern — plus the factory kind these
/// all need. Expressed as seven flags and a field that could be
/// `null` together, the type said nothing about the combinations that
/// cannot occur. This closes it.
/// </remarks>
public abstract record MemberVerdict
{
    private MemberVerdict()
    {
    }

    /// <summary>
    /// A run that entered its plan: its seven decisions ran, so every
    /// flag they wrote along the way is a _computed_ outcome — true
    /// where its condition held, false where it was examined and did
    /// not — never a presumption. A failure is `Fails` or `Refused`, never a
    /// `NotRun` with a flag left unset.
    /// </summary>
    public sealed record NotRun(
        bool NoHumidity,
        bool NoCementClass,
        bool NoFreeEdges,
        bool NoInitialStress,
        bool NoStrengthAtTransfer,
        bool NoConcreteGrade,
        bool NoStrandPattern,
        ImmutableArray<string> Reasons) : MemberVerdict
    {
        public required PrecastKind Kind { get; init; }

        /// <summary>
        /// A profile was taken up for the definition on the way to the
        /// cost comparison. Recorded where the pick was taken.
        /// </summary>
        public bool PicksProfile
        {
            get; init;
        }
    }

    /// <summary>
    /// The run hit the outer bound on its length estimate and stopped
    /// putting new candidates up: the verdict is the most economical
    /// among what it examined before that point, not among all.
    /// </summary>
    public sealed record Cancelled : MemberVerdict
    {
    }

    /// <summary>
    /// Still inside its plan, so no outcome exists yet. There are no
    /// flags to read at that point.
    /// </summary>
    public sealed record Running : MemberVerdict
    {
    }

    /// <summary>
    /// The calculation chain could not clear some limit state.
    /// </summary>
    public sealed record Fails(FailsOn Why) : MemberVerdict;

    /// <summary>
    /// No definition could be offered for the member; the reasons travel
    /// with the verdict.
    /// </summary>
    public sealed record Refused(
        ImmutableArray<MemberProfileRefusal> Refusals) : MemberVerdict;

    /// <summary>
    /// The run was stopped before its own calculation — the check was
    /// cancelled, or a config element failed to produce a value the
    /// step needs.
    /// </summary>
    public sealed record Stopped(string Message) : MemberVerdict;

    /// <summary>
    /// The run stopped before it could decide because some of the
    /// member's inputs are still to be supplied. <paramref name="Inputs"/> names
    /// every input the member is waiting on; at least one is required.
    /// </summary>
    public sealed record Waiting(
        ImmutableArray<AwaitedInput> Inputs) : MemberVerdict
    {
        public ImmutableArray<AwaitedInput> Inputs { get; } = Inputs.IsDefaultOrEmpty
            ? throw new ArgumentException(
                "A member that waits for input names at least one input.",
                nameof(Inputs))
            : Inputs;
    }

    public sealed record Passes : MemberVerdict;
}
