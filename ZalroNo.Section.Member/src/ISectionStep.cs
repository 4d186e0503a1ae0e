using System;
using System.Collections.Immutable;
using System.Threading;

namespace ZalroNo.Section.Member;

/// <summary>
/// One stage laid over a section, working from the section's state to a result.
/// </summary>
public interface ISectionStep<TState>
{
    /// <summary>The facts of the section this step works on.</summary>
    SectionFacts Facts { get; }

    /// <summary>
    /// Worked as far as this step can, returning the result it reached.
    /// </summary>
    StepResult<TState> Step(SectionInput<TState> input, CancellationToken cancellation);

    /// <summary>The step without its checks; by default the same as <see cref="Step"/>.</summary>
    public StepResult<TState> StepUnchecked(SectionInput<TState> input, CancellationToken cancellation) =>
        Step(input, cancellation);

    /// <summary>The stations at which anchorage is to be looked at; none by default.</summary>
    public ImmutableArray<double> AnchorageStations(
        Func<double, SectionResult<TState>> uncheckedAt, CancellationToken cancellation) =>
        ImmutableArray<double>.Empty;

    /// <summary>The effective depth for shear at the face; not known by default.</summary>
    public double? ShearEffectiveDepth_m(StageOutcome<TState>.Solved atTheFace) => null;

    /// <summary>Whether the end anchorage holds; not known by default.</summary>
    public bool? EndAnchorageHolds(StageOutcome<TState>.Solved solved) => null;

    /// <summary>The inherited state with the branch's crack; by default the inherited state as it is.</summary>
    public TState WithCrackOf(TState inherited, TState branch) => inherited;
}
