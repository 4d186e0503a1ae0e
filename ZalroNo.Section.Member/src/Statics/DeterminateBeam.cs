using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Concurrent;

namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// Reactions on a beam lying on two supports, with the <see cref="TwoSupports.ForceLeftOfCut"/>
/// convention for the shear, then the sagging moment and the shear along the beam.
/// </summary>
public sealed class DeterminateBeam
{
    private readonly TwoSupports _supports;
    private readonly BeamLoad[] _loads;
    /// <summary>
    /// Keyed by the raw bits of the doubles, so lookups need exact equality; 0.0 and -0.0 are
    /// separate entries. Callers share each cached array and must not write to it.
    /// </summary>
    private readonly ConcurrentDictionary<(long From, long To, int Samples), double[]> _samples = new();

    private DeterminateBeam(
        TwoSupports supports, BeamLoad[] loads, double left_kN, double right_kN
    )
    {
        _supports = supports;
        _loads = loads;
        LeftReaction_kN = left_kN;
        RightReaction_kN = right_kN;
    }

    /// <summary>Upward reaction on the left support, kN.</summary>
    public double LeftReaction_kN { get; }

    /// <summary>…and on the right one, kN.</summary>
    public double RightReaction_kN { get; }

    /// <summary>The beam on the two supports, all the loads downward.</summary>
    public static DeterminateBeam Solve(
        TwoSupports supports, IReadOnlyList<BeamLoad> loads
    )
    {
        // Every load is taken as downward, so the two reactions together carry the total.
        double total_kN = loads.Sum(load => load.Resultant_kN);
        // Moments about the left support: each load's moment about the beam's left end, less its
        // resultant times the support's offset.
        double momentAboutLeft_kNm = loads.Sum(
            load => load.MomentAboutLeftEnd_kNm - load.Resultant_kN * supports.Left_m
        );
        // Lever rule. A 10 kN point load at 4 m on supports at 1 m and 5 m gives (40 - 10) / 4 =
        // 7.5 kN right and 2.5 kN left.
        double right_kN = momentAboutLeft_kNm / supports.Span_m;

        // The left reaction follows from vertical equilibrium. ToArray copies the list, so later
        // changes to the caller's list do not reach this beam.
        return new DeterminateBeam(supports, loads.ToArray(), total_kN - right_kN, right_kN);
    }

    /// <summary>
    /// The sagging bending moment at <paramref name="x_m"/>: the moments of the reactions left of
    /// the section less those of the loads left of it.
    /// </summary>
    public double SaggingMomentAt_kNm(double x_m)
    {
        double fromReactions_kNm = 0;
        // A reaction counts only once it lies left of the section. At the support itself its arm
        // is zero, so strict or inclusive gives the same moment.
        if (_supports.Left_m < x_m)
        {
            fromReactions_kNm += LeftReaction_kN * (x_m - _supports.Left_m);
        }
        if (_supports.Right_m < x_m)
        {
            fromReactions_kNm += RightReaction_kN * (x_m - _supports.Right_m);
        }

        double fromLoads_kNm = 0;
        foreach (var load in _loads)
        {
            fromLoads_kNm += load.MomentLeftOfAbout_kNm(x_m);
        }

        // Sagging is positive: upward reactions add and downward loads subtract.
        return fromReactions_kNm - fromLoads_kNm;
    }

    /// <summary>
    /// The sagging bending moment at equal steps across [from, to], end and end inclusive, kept
    /// for each range and number of samples once computed.
    /// </summary>
    internal double[] SaggingMomentsAcross_kNm(
        double from_m, double to_m, int samples
    ) => _samples.GetOrAdd(
        (BitConverter.DoubleToInt64Bits(from_m), BitConverter.DoubleToInt64Bits(to_m), samples),
        _ =>
        {
            // Gives samples + 1 values, both ends included. With samples = 4 over [0, 2] the
            // stations are 0, 0.5, 1, 1.5 and 2.
            var moments_kNm = new double[samples + 1];
            for (int i = 0; i <= samples; i++)
            {
                // Multiplies by i before dividing by samples, so i = samples lands on from + (to -
                // from).
                moments_kNm[i] = SaggingMomentAt_kNm(from_m + (to_m - from_m) * i / samples);
            }
            return moments_kNm;
        }
    );

    /// <summary>
    /// Both supports, along with the position of every point load.
    /// </summary>
    internal IEnumerable<double> Kinks_m =>
        new[] { _supports.Left_m, _supports.Right_m }
            .Concat(_loads.OfType<BeamLoad.Point>().Select(load => load.X_m))
            .ToArray();

    /// <summary>Where the shear diagram has an edge of its own: <see cref="Kinks_m"/>, and each linear load's start and end.</summary>
    internal IEnumerable<double> DiagramBreaks_m =>
        Kinks_m.Concat(_loads
            .OfType<BeamLoad.Linear>()
            .SelectMany(load => new[] { load.Start_m, load.End_m }));

    /// <summary>The shear just left of a support or a load at <paramref name="x_m"/>.</summary>
    public double ShearJustLeftOf_kN(double x_m) =>
        _supports.ForceLeftOfCut(LeftReaction_kN, RightReaction_kN, _loads, x_m, includeAtCut: false);

    /// <summary>The shear just right of it.</summary>
    public double ShearJustRightOf_kN(double x_m) =>
        _supports.ForceLeftOfCut(LeftReaction_kN, RightReaction_kN, _loads, x_m, includeAtCut: true);
}
