using System.Collections.Immutable;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A maximal Y-span over which every selected strand's bonding state is constant (the
/// "control sections"). 1D: all strands run the full length, so state varies with Y only.
/// </summary>
public sealed record PlanBand(double From_mm, double To_mm);

/// <summary>
/// One selected strand: its fixed height plus its bonding ranges, sorted along X and
/// contiguous over <c>[0, L]</c> (adjacent runs share a boundary X).
/// </summary>
public sealed record PlanStrand(double Y_mm, ImmutableArray<PlanRun> Runs);

/// <summary>One bar (longitudinal rebar) at a height.</summary>
public sealed record PlanBar(double Y_mm, double Diameter_mm, bool Top);

/// <summary>One height level with the bars passing through it.</summary>
public sealed record PlanBarLevel(double Y_mm, string Layers);

/// <summary>One grid column of the precast piece.</summary>
public sealed record PlanBlock(int Index, string Name, double FromX_m, double ToX_m,
    double FromY_mm, double ToY_mm, bool IsSelected, bool IsRefused);

/// <summary>A maximal X-run over which one strand's perfect/debond state is constant.</summary>
public abstract record PlanRun(double From_m, double To_m)
{
    /// <summary>Bonded (perfect) — the strand is launched under tension for this run.</summary>
    public sealed record Bonded(double From_m, double To_m) : PlanRun(From_m, To_m);

    /// <summary>Debonded — the strand is detensioned (kept slack) for this run.</summary>
    public sealed record Debonded(double From_m, double To_m) : PlanRun(From_m, To_m);
}
