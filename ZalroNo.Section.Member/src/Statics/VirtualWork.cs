using System.Collections.Immutable;

namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// The deflection of a beam from its curvature diagram, by the work of a unit load at each
/// section against the curvature along the beam.
/// </summary>
public static class VirtualWork
{
    /// <summary>
    /// Downward positive, m, at each of <paramref name="sections_m"/>, <paramref name="saggingCurvature_perM"/>
    /// paired one to one with it in units per metre, on the given two supports.
    /// </summary>
    public static ImmutableArray<double> DownwardDeflection_m(
        ImmutableArray<double> sections_m,
        ImmutableArray<double> saggingCurvature_perM,
        TwoSupports supports
    )
    {
        // Curvatures pair with sections by index, so the lengths must match.
        if (sections_m.Length != saggingCurvature_perM.Length)
        {
            throw new ArgumentException(
                $"Each section needs one curvature; got {sections_m.Length} sections and {saggingCurvature_perM.Length} curvatures.");
        }
        // The weights depend only on the sections, so they are computed once for all targets.
        var tributary_m = TributaryLengths_m(sections_m);

        return sections_m
            .Select(target_m =>
            {
                // One beam solve per target. The work grows with the square of the number of
                // sections.
                var moments = UnitLoadMoments_m(sections_m, supports, target_m);
                double work = 0;
                for (int i = 0; i < sections_m.Length; i++)
                {
                    // A sum approximating the integral of curvature times unit-load moment. Both
                    // are positive when sagging, so the result is positive downward.
                    work += saggingCurvature_perM[i] * moments[i] * tributary_m[i];
                }
                return work;
            })
            .ToArray()
            .ToImmutableArray();
    }

    /// <summary>The sagging moment of a downward unit load at <paramref name="target_m"/>, at each of the <paramref name="sections_m"/>.</summary>
    public static ImmutableArray<double> UnitLoadMoments_m(
        ImmutableArray<double> sections_m, TwoSupports supports, double target_m
    )
    {
        // With a unit load of 1 kN, the moments in kNm read as metres per unit load.
        var beam = DeterminateBeam.Solve(supports, [new BeamLoad.Point(target_m, 1)]);
        return sections_m.Select(beam.SaggingMomentAt_kNm).ToArray().ToImmutableArray();
    }

    /// <summary>
    /// Each station's own share of the beam's length, half the distance across its two
    /// neighbours.
    /// </summary>
    public static ImmutableArray<double> TributaryLengths_m(ImmutableArray<double> sections_m)
    {
        // Assumes ascending sections; out of order gives negative weights. End stations take half
        // of one gap. Sections 0, 1 and 3 give 0.5, 1.5 and 1, which sum to the length of 3. A
        // single section gives 0, and an empty array gives an empty result.
        int last = sections_m.Length - 1;
        return sections_m
            .Select((x_m, i) => ((i == last ? x_m : sections_m[i + 1])
                               - (i == 0 ? x_m : sections_m[i - 1])) / 2)
            .ToArray()
            .ToImmutableArray();
    }
}
