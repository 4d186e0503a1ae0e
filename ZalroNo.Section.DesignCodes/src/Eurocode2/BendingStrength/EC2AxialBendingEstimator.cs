/*
 * Estimates the utilization of a concrete section under axial force and biaxial moments by
 * comparing each load arm with a fully plastic support function sampled over unit directions.
 * Construction evaluates the support once over a fixed polar/azimuth grid; each estimate scans
 * that grid for the worst load-to-support ratio, then refines it with a compass search. Moments
 * are divided by the support's radius so they share the force scale. The reported utilization is
 * the largest over all arms.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

// Estimates the utilization of a section under axial force and biaxial bending from its fully plastic support
// function: the largest load-to-support ratio over a fixed grid of directions, refined by a pattern search
// around the best grid direction.
public sealed class EC2AxialBendingEstimator
{
    public const double PruneMargin = 0.05;

    private const int PolarSteps = 24;
    private const int AzimuthSteps = 36;
    private const double SmallestStep = 0.001;

    private readonly FullyPlasticSupport _support;
    private readonly GridDirection[] _grid;

    private EC2AxialBendingEstimator(FullyPlasticSupport support)
    {
        _support = support;
        // Both poles appear once, because azimuth has no effect there; the 23 inner rings of 36
        // azimuths give 2 + 23 × 36 = 830 directions.
        _grid = new GridDirection[2 + (PolarSteps - 1) * AzimuthSteps];
        var index = 0;
        _grid[index++] = At(0.0, 0.0);
        _grid[index++] = At(Math.PI, 0.0);
        for (var i = 1; i < PolarSteps; i++)
        {
            for (var j = 0; j < AzimuthSteps; j++)
            {
                _grid[index++] = At(Math.PI * i / PolarSteps, 2.0 * Math.PI * j / AzimuthSteps);
            }
        }
    }

    private GridDirection At(double polar, double azimuth)
    {
        var (a, b, c) = Direction(polar, azimuth);
        return new GridDirection(polar, azimuth, a, b, c, _support.At(a, b, c));
    }

    public static EC2AxialBendingEstimator For(ConcreteSection section, double f_cd_Pa)
    {
        var support = FullyPlasticSupport.Of(section, f_cd_Pa);
        // No support means no estimator, so callers must handle a null result.
        if (support is null)
        {
            return null;
        }

        return new EC2AxialBendingEstimator(support);
    }

    public double EstimateUtilization(UlsDesignActions actions, UlsLoadPath loadPath) =>
        actions.Arms.Max(arm =>
        {
            var n = arm.N.Newtons;
            var mx = arm.Mx.NewtonMeters / _support.Radius_m;
            var my = arm.My.NewtonMeters / _support.Radius_m;
            // Proportional scales the whole load; ConstantAxial keeps the arm's axial force fixed
            // and scales only what lies beyond it.
            var held = loadPath switch
            {
                UlsLoadPath.Proportional => new HeldAxial(0.0),
                UlsLoadPath.ConstantAxial => new HeldAxial(arm.N.Newtons),
            };
            return ArmUtilization(n, mx, my, held);
        });

    private double ArmUtilization(double n, double mx, double my, HeldAxial held)
    {
        // The ratio of the load beyond the held axial to the support left over by it; unbounded where the held
        // axial already uses up the support in this direction.
        double Ratio(double a, double b, double c, double support)
        {
            var reserve = support - a * held.N;
            if (!(reserve > 0.0))
            {
                return double.PositiveInfinity;
            }

            return (a * (n - held.N) + b * mx + c * my) / reserve;
        }

        // Only under a held axial: the force against the support straight along the axial axis,
        // e.g. n = −500 kN uses the support at (−1, 0, 0).
        var axialOnly = held.N == 0.0 ? 0.0 : Math.Abs(n) / _support.At(Math.Sign(n), 0.0, 0.0);
        // Pure axial force with the axial held leaves nothing to scale, so the axial ratio is the
        // answer.
        if (held.N != 0.0 && mx == 0.0 && my == 0.0)
        {
            return axialOnly;
        }

        var best = (Ratio: double.NegativeInfinity, Polar: 0.0, Azimuth: 0.0);
        foreach (var direction in _grid)
        {
            var ratio = Ratio(direction.A, direction.B, direction.C, direction.Support);
            if (ratio > best.Ratio)
            {
                best = (ratio, direction.Polar, direction.Azimuth);
            }
        }

        // The search starts at the grid's polar spacing, π/24 ≈ 0.131 rad, and stops after eight
        // halvings take it below 0.001.
        var step = Math.PI / PolarSteps;
        while (step > SmallestStep)
        {
            var improved = false;
            ReadOnlySpan<(double Polar, double Azimuth)> moves = [(step, 0.0), (-step, 0.0), (0.0, step), (0.0, -step)];
            foreach (var (dPolar, dAzimuth) in moves)
            {
                var polar = best.Polar + dPolar;
                var azimuth = best.Azimuth + dAzimuth;
                var (a, b, c) = Direction(polar, azimuth);
                var ratio = Ratio(a, b, c, _support.At(a, b, c));
                // A strictly larger ratio recentres the search and keeps the same step; the step
                // halves only after a full round without gain.
                if (!(ratio <= best.Ratio))
                {
                    best = (ratio, polar, azimuth);
                    improved = true;
                }
            }

            if (!improved)
            {
                step /= 2.0;
            }
        }

        if (!double.IsPositiveInfinity(best.Ratio))
        {
            return Math.Max(best.Ratio, axialOnly);
        }

        // The held axial exhausts the support in every direction tried, so both the full load and
        // its axial part alone are rated proportionally instead.
        return Math.Max(
            ArmUtilization(n, mx, my, new HeldAxial(0.0)),
            ArmUtilization(n, 0.0, 0.0, new HeldAxial(0.0)));
    }

    /// <summary>
    /// A is the axial component, B and C the two scaled moment components.
    /// </summary>
    private static (double A, double B, double C) Direction(double polar, double azimuth) =>
        (Math.Cos(polar), Math.Sin(polar) * Math.Cos(azimuth), Math.Sin(polar) * Math.Sin(azimuth));

    private readonly record struct HeldAxial(double N);

    private readonly record struct GridDirection(double Polar, double Azimuth, double A, double B, double C, double Support);
}
