using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Member;

/// <summary>
/// The dead weight to apply along a member's own axis, across its full length.
/// </summary>
public abstract record SelfWeightAlong
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Uniform and Varying are the
    /// only forms of self-weight, and a switch handling both covers every case; no outside type can
    /// add another.
    /// </summary>
    private SelfWeightAlong()
    {
    }

    /// <summary>One self-weight value for the whole length.</summary>
    public sealed record Uniform(double Downward_kNPerM) : SelfWeightAlong;

    /// <summary>Self-weight that varies along the length, the intensity over each of
    /// <see cref="Runs"/>.</summary>
    public sealed record Varying(ImmutableArray<SelfWeightRun> Runs) : SelfWeightAlong
    {
        /// <summary>The whole dead load over all runs (kN).</summary>
        public double Total_kN => Runs.Sum(run => run.Downward_kNPerM * (run.To_m - run.From_m));
    }
}

/// <summary>One piece of the piecewise self-weight: the intensity, in kN/m downward along
/// the member's own axis, applying over <c>From_m .. To_m</c>.</summary>
/// <param name="From_m">The run's start, along the member's span coordinate (m).</param>
/// <param name="To_m">The run's end (m).</param>
/// <param name="Downward_kNPerM">The intensity (kN/m), downward along the member's axis.</param>
public sealed record SelfWeightRun(double From_m, double To_m, double Downward_kNPerM);
